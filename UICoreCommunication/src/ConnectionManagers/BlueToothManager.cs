/*
 * Sets up the Bluetooth variant of the serial connection manager, with a Timeout of 15000 and the
 * BlueTooth connection type.
 */
using SerialPortWrapper;
using SerialPortWrapper.Links.BlueToothLink;
namespace UI.Core.Communication.ConnectionManagers
{
    public class BlueToothManager : SerialConnectionManagerBase<BlueToothManager, BlueToothLink>
    {
        public override int Timeout => 15000;

        public override ConnectionType ConnectionType => ConnectionType.BlueTooth;
    }
}
