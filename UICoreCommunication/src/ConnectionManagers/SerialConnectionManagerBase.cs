/*
 * Supplies the hooks that the generic connection manager base calls for serial-type links: which
 * advanced commands read the configuration, count the records and remove them, and how raw replies
 * become parameter values, advanced responses and records. Whether records are removed after
 * reading follows RemoveRecordsAfterRead alone.
 */
using System.Collections.Generic;
using Jalterex.Functional;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Communication.ConnectionManagers
{
    /// <summary>The advanced-command hooks, the same for the serial port and the Bluetooth serial link.</summary>
    public abstract class SerialConnectionManagerBase<TConnectionManager, TLink> : ConnectionManagerBase<TConnectionManager, TLink>
        where TConnectionManager : class, new()
        where TLink : ILink, new()
    {
        /// <summary>Whether ReadRecords removes the records from the device once they are in the file.</summary>
        public bool RemoveRecordsAfterRead { get; set; }

        protected override IEnumerable<Result<AdvancedCommand>> GetConfigurationCommands()
        {
            yield return AdvancedCommand.GetAdvancedCommand(ProtocolId.ReadParameters);
        }

        /// <summary>
        /// Only a valid reply to the parameter command is parsed; a valid reply that carries any
        /// other command id fails as well.
        /// </summary>
        protected override Result<List<ResponseValue>> GetValuesInternal(AdvancedResponse response) =>
            response.IsValid && response.CommandId == CommandId.ParameterData
                ? Result.Ok(new StatusDataResponse(response.Bytes).GetValues())
                : Result.Fail<List<ResponseValue>>("Response was not valid");

        protected override Result<AdvancedCommand> GetTotalRecordsCommand() => AdvancedCommand.GetAdvancedCommand(ProtocolId.TotalRecords);

        protected override Result<AdvancedCommand> GetRemoveCommand() => AdvancedCommand.GetAdvancedCommand(ProtocolId.RemoveRecords);

        /// <summary>
        /// False unless a caller sets the property, since a bool starts as false.
        /// </summary>
        protected override bool DoRemove() => RemoveRecordsAfterRead;

        /// <summary>
        /// A reply that is not a ResponseBase, or that has fewer than 14 bytes, gives null, that
        /// is, no advanced response.
        /// </summary>
        protected override Maybe<AdvancedResponse> GetAdvancedResponse(ResponseRecord responseRecord) =>
            responseRecord is ResponseBase response && response.Bytes.Length >= 14 ? new AdvancedResponse(response.Bytes) : null;

        /// <summary>
        /// Record reads its time, latitude, longitude and speed from the first 18 payload bytes, so
        /// the payload needs at least that many.
        /// </summary>
        protected override Record GetRecord(AdvancedResponse response) => new Record(response.Payload);
    }
}
