/*
 * Sets up the serial port variant of the serial connection manager, with a Timeout of 10000 and
 * the SerialPort connection type.
 */
using SerialPortWrapper;
using SerialPortWrapper.Links.SerialPortLink;
namespace UI.Core.Communication.ConnectionManagers
{
    public class SerialPortManager : SerialConnectionManagerBase<SerialPortManager, SerialPortLink>
    {
        public override int Timeout => 10000;

        public override ConnectionType ConnectionType => ConnectionType.SerialPort;
    }
}
