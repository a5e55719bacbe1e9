using Jalterex.Firmware;

namespace UI.Core.Communication.Interfaces
{
    /// <summary>Reports the progress of a firmware upload.</summary>
    public delegate void TransmissionEventHandler(object sender, Transmission transmission);

    public interface IConnectionManager
    {
        event TransmissionEventHandler OnTransmissionStateChanged;
    }
}
