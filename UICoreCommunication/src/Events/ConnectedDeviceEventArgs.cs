/*
 * Carries a connected device to event handlers; the value is set once in the constructor and is
 * read-only afterwards.
 */
using System;

namespace UI.Core.Communication.Events
{
    public class ConnectedDeviceEventArgs : EventArgs
    {
        public ConnectedDevice ConnectedDevice { get; }

        public ConnectedDeviceEventArgs(ConnectedDevice connectedDevice)
        {
            ConnectedDevice = connectedDevice;
        }
    }
}
