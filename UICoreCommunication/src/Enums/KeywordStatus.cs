namespace UI.Core.Enums
{
    /// <summary>The keyword state as the device reports it (0 or 1); NotSupported is never sent.</summary>
    public enum KeywordStatus
    {
        NotSet = 0,
        Set = 1,
        NotSupported = 2
    }

    /// <summary>The PIN state code of a SIM operation reply.</summary>
    public enum PinState
    {
        Ready = 0,
        Disabled = 1,
        WrongPin = 2,
        PukRequired = 3
    }
}
