namespace UI.Core.Communication.Commands.AdvancedCommands
{
    /// <summary>
    /// The first four bytes of an advanced frame: which operation a request asks for. The reply
    /// repeats it.
    /// </summary>
    public enum ProtocolId : uint
    {
        GetStatus = 0x01,
        FormatSd = 0x02,
        RequestLls = 0x03,
        ResetSentData = 0x04,
        ResetReceivedData = 0x05,
        ResetSentSms = 0x06,
        ResetReceivedSms = 0x07,
        ReadParameters = 0x08,
        TotalRecords = 0x09,
        RemoveRecords = 0x0B,
        SimCard = 0x0C,
        BluetoothSearch = 0x0D
    }

    /// <summary>
    /// Bytes 8-9 of a reply: what its payload holds. A request carries 0.
    /// </summary>
    public enum CommandId : ushort
    {
        Request = 0x00,
        StatusData = 0x81,
        FormatSdAck = 0x82,
        RequestLlsResponse = 0x83,
        ResetSentDataAck = 0x84,
        ResetReceivedDataAck = 0x85,
        ResetSentSmsAck = 0x86,
        ResetReceivedSmsAck = 0x87,
        ParameterData = 0x88,
        TotalRecordsAck = 0x89,
        Record = 0x8A,
        RemoveRecordsAck = 0x8B,
        SimCardData = 0x8C,
        BluetoothSearchData = 0x8D,
        Nack = 0xFF
    }
}
