/*
 * Builds advanced-protocol requests, each a four-byte protocol id plus a four-byte request id,
 * which PacketGenerator.GenerateAdvancedCommand turns into a frame. The factory overloads narrow
 * step by step: enum to bytes, bytes with a default request id, then a length check that returns a
 * Result. The default request id carries a fresh sequence byte so a reply can be matched to its
 * request. The SimCard and BluetoothSearch helpers call the enum overload.
 */
using System;
using System.Threading;
using Jalterex.Functional;
using SerialPortWrapper;
using SerialPortWrapper.Interfaces;

namespace UI.Core.Communication.Commands.AdvancedCommands
{
    /// <summary>
    /// An advanced request: the operation's protocol id and a request id [0, sequence, argument
    /// high, argument low] that the reply repeats.
    /// </summary>
    public class AdvancedCommand : ICommand
    {
        /// <summary>
        /// One counter shared by all requests and threads.
        /// </summary>
        private static int _sequence;

        public AdvancedCommand(byte[] protocolId, byte[] requestId)
        {
            ProtocolId = protocolId;
            RequestId = requestId;
        }

        public byte[] ProtocolId { get; }

        public byte[] RequestId { get; }

        /// <summary>
        /// Interlocked keeps each increment distinct across threads. The cast keeps only the low
        /// byte, so after 255 comes 0 and ids repeat every 256 requests.
        /// </summary>
        public static byte NextRequestId => (byte)Interlocked.Increment(ref _sequence);

        public byte[] GetBytes() => PacketGenerator.GenerateAdvancedCommand(ProtocolId, RequestId);

        public static Result<AdvancedCommand> GetAdvancedCommand(byte[] protocolId, Func<byte[]> requestId)
        {
            // The factory runs once, before validation.
            var id = requestId();
            // Both arrays must hold exactly 4 bytes; null or any other length gives the failure
            // below. For example, a 2-byte protocol id fails.
            return protocolId?.Length == 4 && id?.Length == 4
                ? Result.Ok(new AdvancedCommand(protocolId, id))
                : Result.Fail<AdvancedCommand>("Protocol and request ids have 4 bytes");
        }

        public static Result<AdvancedCommand> GetAdvancedCommand(byte[] protocolId) =>
            GetAdvancedCommand(protocolId, () => new byte[] { 0, NextRequestId, 0, 0 });

        /// <summary>
        /// EndianBitConverter turns the enum's uint into its four bytes, for example
        /// ProtocolId.SimCard (0x0C).
        /// </summary>
        public static Result<AdvancedCommand> GetAdvancedCommand(AdvancedCommands.ProtocolId protocolId) =>
            GetAdvancedCommand(EndianBitConverter.GetBytes((uint)protocolId));
    }

    public static class SimCardAdvancedCommand
    {
        public static Result<AdvancedCommand> GetCommand() => AdvancedCommand.GetAdvancedCommand(ProtocolId.SimCard);
    }

    public static class BluetoothAdvancedCommand
    {
        public static Result<AdvancedCommand> BluetoothSearch() => AdvancedCommand.GetAdvancedCommand(ProtocolId.BluetoothSearch);
    }
}
