namespace UI.Core.Communication.Events
{
    public enum NotificationType
    {
        Success,
        Failure,
        Info,
        YesNo,
        KeywordInput,
        Unlock,
        Disconnect,
        Coordinates
    }

    public enum FirmwareUpdateState
    {
        Transmiting,
        Error
    }

    /// <summary>A device that a connection was made to.</summary>
    public class ConnectedDevice
    {
    }
}
