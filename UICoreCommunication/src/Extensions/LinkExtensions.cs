/*
 * Gives ILink extension methods that open the link when it is not yet open, close it, and send
 * single advanced requests. Each Device and Reset method passes one ProtocolId to the private
 * Request, which builds the command, sends it through the link's tunnel and waits for the reply on
 * the calling thread, so these methods block. A missing or short reply gives null, and callers
 * must check for it before reading.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper.Interfaces;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Communication.Extensions
{
    /// <summary>Opens and closes the link, and runs the device operations that one advanced request does.</summary>
    public static class LinkExtensions
    {
        /// <summary>
        /// An open link is reused as it is; otherwise it is opened under its own name, and the
        /// result of opening is passed back.
        /// </summary>
        public static async Task<Result> GetConnection(this ILink link, CancellationToken cancellationToken) =>
            link.IsOpen ? Result.Ok() : await link.OpenConnection(link.Name, cancellationToken);

        public static Result CloseConnection(this ILink link) => link.Close();

        public static AdvancedResponse DeviceGetStatus(this ILink link, CancellationToken cancellationToken) =>
            link.Request(ProtocolId.GetStatus, cancellationToken);

        public static AdvancedResponse DeviceFormatMicroSd(this ILink link, CancellationToken cancellationToken) =>
            link.Request(ProtocolId.FormatSd, cancellationToken);

        public static AdvancedResponse DeviceGetActualLlsIds(this ILink link, CancellationToken cancellationToken) =>
            link.Request(ProtocolId.RequestLls, cancellationToken);

        public static AdvancedResponse ResetSentData(this ILink link, CancellationToken cancellationToken) =>
            link.Request(ProtocolId.ResetSentData, cancellationToken);

        public static AdvancedResponse ResetReceivedData(this ILink link, CancellationToken cancellationToken) =>
            link.Request(ProtocolId.ResetReceivedData, cancellationToken);

        public static AdvancedResponse ResetSentSms(this ILink link, CancellationToken cancellationToken) =>
            link.Request(ProtocolId.ResetSentSms, cancellationToken);

        public static AdvancedResponse ResetReceivedSms(this ILink link, CancellationToken cancellationToken) =>
            link.Request(ProtocolId.ResetReceivedSms, cancellationToken);

        /// <summary>The reply to the request, or null when none came.</summary>
        private static AdvancedResponse Request(this ILink link, ProtocolId protocolId, CancellationToken cancellationToken)
        {
            var command = AdvancedCommand.GetAdvancedCommand(protocolId).Value;
            // GetAwaiter().GetResult() blocks the calling thread until the tunnel finishes and
            // rethrows any exception it raised directly, not wrapped in an AggregateException.
            var response = link.Tunnel(command.ProtocolId, command.RequestId, cancellationToken).GetAwaiter().GetResult();
            // With no reply, response?.Bytes.Length is null and null >= 14 is false, so a missing
            // reply and, say, a 10-byte reply both give null.
            return response?.Bytes.Length >= 14 ? new AdvancedResponse(response.Bytes) : null;
        }
    }
}
