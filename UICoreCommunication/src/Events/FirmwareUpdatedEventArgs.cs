/*
 * Event data for firmware update progress on a port. The full constructor sets the state, the
 * transmitted count and the error. The shorter constructors fill in the rest. A state alone gives
 * 0 transmitted and no error. A count alone implies the Transmiting state. An error alone implies
 * the Error state with 0 transmitted.
 */
using System;

namespace UI.Core.Communication.Events
{
    public class FirmwareUpdatedEventArgs : EventArgs
    {
        public int Transmited { get; }

        public string Error { get; }

        public string PortName { get; set; }

        public FirmwareUpdateState FirmwareUpdateState { get; private set; }

        public FirmwareUpdatedEventArgs(string portName, FirmwareUpdateState firmwareUpdateState, int transmited, string error)
        {
            PortName = portName;
            FirmwareUpdateState = firmwareUpdateState;
            Transmited = transmited;
            Error = error;
        }

        public FirmwareUpdatedEventArgs(string portName, FirmwareUpdateState firmwareUpdateState) : this(portName, firmwareUpdateState, 0, null) {}

        public FirmwareUpdatedEventArgs(string portName, int transmited) : this(portName, FirmwareUpdateState.Transmiting, transmited, null) {}

        public FirmwareUpdatedEventArgs(string portName, string error) : this(portName, FirmwareUpdateState.Error, 0, error) {}
    }
}
