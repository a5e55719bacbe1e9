/*
 * Sends one advanced command over a new link and turns the reply into a result. The link borrows
 * this manager's connection name. SendAdvancedCommand runs SendAsync under ExecuteWithTimeout with
 * the manager's Timeout and the message "Read timeout". An empty reply becomes the failure "Failed
 * to get statuses". A reply is then passed to GetAdvancedResponse, and "Invalid response" is
 * reported when that step gives nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : IConnectionManager where TConnectionManager : class, new() where TLink : ILink, new()
    {
        internal async Task<Result<AdvancedResponse>> SendAdvancedCommand(
            byte[] protocolId,
            byte[] requestId,
            CancellationToken cancellationToken)
        {
            return await ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(ct => this.SendAsync(new Link<AdvancedResponse>(), PacketGenerator.GenerateAdvancedCommand(protocolId, requestId), false, ct), this.Timeout, "Read timeout", cancellationToken)
                .ToResult("Failed to get statuses")
                .OnSuccess<ResponseBase, AdvancedResponse>(this.GetAdvancedResponse)
                .ToResult("Invalid response");
        }

        /// <summary>Opens the given link on this manager's port, sends the packet and reads the reply.</summary>
        private async Task<Maybe<ResponseBase>> SendAsync(LinkBase<AdvancedResponse> link, byte[] packet, bool keepOpen, CancellationToken cancellationToken)
        {
            // The new link has no port of its own, so it takes the connection name of this
            // manager's Link before it opens.
            link.ConnectionName = Link.ConnectionName;
            // A link that does not open gives None, and nothing is written.
            if (!link.TryOpen(link))
                return Maybe<ResponseBase>.None;

            try
            {
                // The link is read only after a successful write; a failed write gives None
                // without a read.
                return (await link.WriteAsync(packet, cancellationToken)).IsSuccess ? await link.ReadAsync(cancellationToken) : Maybe<ResponseBase>.None;
            }
            finally
            {
                // The finally block runs on every exit, including a cancelled or failing read. It
                // closes the link unless keepOpen is set, and SendAdvancedCommand always passes
                // false.
                if (!keepOpen)
                    link.TryClose();
            }
        }
    }
}
