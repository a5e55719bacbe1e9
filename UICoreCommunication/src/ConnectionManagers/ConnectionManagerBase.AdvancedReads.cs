/*
 * Advanced-protocol operations of the connection manager. Most requests go through
 * AdvancedReadInternal, which tunnels a protocol id and request id over Link. It accepts only an
 * advanced reply, complete or incomplete, converted by the subclass's GetAdvancedResponse.
 * Subclasses supply the device-specific parts: the configuration read commands and their parsing,
 * the total-records and remove commands, whether to remove, and how a record is built. Reset,
 * firmware update and record reading hold _semaphore for their whole exchange, while the single
 * reads here do not take it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using Jalterex.Firmware;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : IConnectionManager
        where TConnectionManager : class, new()
        where TLink : ILink, new()
    {
        /// <summary>
        /// Holds the semaphore across both steps: defaultcfg, then savecfg. Each is written and
        /// then read back by its own protocol and request ids. A failed or unsuccessful reset skips
        /// the save.
        /// </summary>
        public async Task<Result> ResetCommandAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync();
            try
            {
                var resetToDefaultInternalCommand = new ResetToDefaultCommand();
                var storeConfigurationCommand = new StoreConfigurationCommand();

                return await Link.WriteAsync(resetToDefaultInternalCommand, cancellationToken)
                    .OnSuccess(() => Link.ReadAsync(resetToDefaultInternalCommand.ProtocolId, resetToDefaultInternalCommand.RequestId, cancellationToken))
                    .Ensure(r => r.Successful, "Reset failed")
                    .OnSuccess(_ => Link.WriteAsync(storeConfigurationCommand, cancellationToken))
                    .OnSuccess(() => Link.ReadAsync(storeConfigurationCommand.ProtocolId, storeConfigurationCommand.RequestId, cancellationToken))
                    .OnSuccess(r => r.ToResult(() => storeConfigurationCommand.RequestId[1] = NextRequestId))
                    .Ensure(r => r.Successful, "Save command failed");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Runs the subclass's configuration commands in turn and concatenates their values. The
        /// first failure is returned and the values gathered so far are dropped.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> GetValues(CancellationToken cancellationToken)
        {
            var responseValues = new List<ResponseValue>();

            foreach (var command in GetConfigurationCommands())
            {
                var read = await AdvancedReadInternal(command.Value.ProtocolId, command.Value.RequestId, cancellationToken)
                    .OnSuccess(r => GetValuesInternal(r))
                    .WithSuccess(values => responseValues.AddRange(values));
                if (read.IsFailure)
                    return read;
            }

            // Success carrying the values of every command in command order.
            return Result.From(true, responseValues);
        }

        public async Task<Result> UpdateFirmwareAsync(string imei, string version, FileInfo fileInfo,
            CancellationToken cancellationToken)
        {
            // The updater writes to Link.Stream directly, with the device type fixed to Fmb936.
            var updater = new FirmwareUpdater(imei, version, fileInfo, Link.Stream, DeviceType.Fmb936);
            await _semaphore.WaitAsync();
            try
            {
                // The handler is removed in finally, so repeated updates do not stack
                // subscriptions.
                updater.OnTransmissionStateChanged += OnFirmwareTransmissionStateChanged;
                return await updater.Update(cancellationToken);
            }
            finally
            {
                updater.OnTransmissionStateChanged -= OnFirmwareTransmissionStateChanged;
                _semaphore.Release();
            }
        }

        /// <summary>
        /// The caller's factory supplies the request id, for example to carry an argument in bytes
        /// 2-3. The reply's payload is returned as an array.
        /// </summary>
        public async Task<Result<byte[]>> AdvancedReadAndGetValue(byte[] protocolId, Func<byte[]> advancedCommandRequestIdList, CancellationToken cancellationToken)
        {
            var command = AdvancedCommand.GetAdvancedCommand(protocolId, advancedCommandRequestIdList);

            return await AdvancedReadInternal(command.Value.ProtocolId, command.Value.RequestId, cancellationToken)
                          .ToResultOf(r => r.Payload);
        }

        /// <summary>
        /// Same read with a fresh default request id; the payload comes back as a read-only
        /// collection.
        /// </summary>
        public async Task<Result<IReadOnlyCollection<byte>>> AdvancedReadAndGetValue(byte[] protocolId, CancellationToken cancellationToken)
        {
            var command = AdvancedCommand.GetAdvancedCommand(protocolId);

            return await AdvancedReadInternal(command.Value.ProtocolId, command.Value.RequestId, cancellationToken)
                          .ToResultOf(r => (IReadOnlyCollection<byte>)r.Payload);
        }

        /// <summary>
        /// Only success or failure is returned; the payload is dropped.
        /// </summary>
        public async Task<Result> AdvancedRead(byte[] protocolId, CancellationToken cancellationToken)
        {
            var command = AdvancedCommand.GetAdvancedCommand(protocolId);
            return await AdvancedReadInternal(command.Value.ProtocolId, command.Value.RequestId, cancellationToken);
        }

        public async Task<Result<IReadOnlyCollection<byte>>> ReadSimCardInformation(CancellationToken cancellationToken)
        {
            var command = SimCardAdvancedCommand.GetCommand();
            return await AdvancedReadInternal(command.Value.ProtocolId, command.Value.RequestId, cancellationToken)
                          .ToResultOf(r => (IReadOnlyCollection<byte>)r.Payload);
        }

        public async Task<Result<IReadOnlyCollection<byte>>> ReadBluetoothDeviceSearch(CancellationToken cancellationToken)
        {
            var command = BluetoothAdvancedCommand.BluetoothSearch();
            return await AdvancedReadInternal(command.Value.ProtocolId, command.Value.RequestId, cancellationToken)
                          .ToResultOf(r => (IReadOnlyCollection<byte>)r.Payload);
        }

        protected abstract IEnumerable<Result<AdvancedCommand>> GetConfigurationCommands();

        protected abstract Result<List<ResponseValue>> GetValuesInternal(AdvancedResponse response);

        protected abstract Result<AdvancedCommand> GetTotalRecordsCommand();
        protected abstract Result<AdvancedCommand> GetRemoveCommand();
        protected abstract bool DoRemove();
        protected abstract Maybe<AdvancedResponse> GetAdvancedResponse(ResponseRecord responseRecord);
        protected abstract Record GetRecord(AdvancedResponse response);

        /// <summary>
        /// Forwards each firmware transmission state to onTransmissionStateChanged. It is virtual,
        /// so a subclass can override it.
        /// </summary>
        protected virtual void OnFirmwareTransmissionStateChanged(Transmission t)
        {
            onTransmissionStateChanged(this, t);
        }

        /// <summary>
        /// Draws from the same counter as the request ids that AdvancedCommand builds.
        /// </summary>
        private static byte NextRequestId => AdvancedCommand.NextRequestId;

        /// <summary>
        /// The total records request is acknowledged with the number of records, which follow
        /// one frame each; they are written to the file one line each, then removed from the
        /// device when DoRemove says so.
        /// </summary>
        private async Task<Result> ReadRecordsInternal(FileInfo fileInfo, CancellationToken token)
        {
            // The value returned by EnterAsync releases the semaphore when the using block ends,
            // including on every early return.
            using (await _semaphore.EnterAsync())
            {
                var total = GetTotalRecordsCommand();
                if (total.IsFailure)
                    return total;

                // The reply must be a valid TotalRecordsAck. GetAdditionalResponsesCount then
                // gives how many record frames follow.
                var count = await AdvancedReadInternal(total.Value.ProtocolId, total.Value.RequestId, token)
                    .Ensure(r => r.IsValid && r.CommandId == CommandId.TotalRecordsAck, "Response was not valid")
                    .OnSuccess(GetAdditionalResponsesCount);
                if (count.IsFailure)
                    return count;

                var records = new List<string>();
                // For example, a count of 3 reads three more frames under the same protocol and
                // request ids as the total request. A count of 0 writes an empty file.
                for (int i = 0; i < count.Value; i++)
                {
                    // Each frame must be a valid Record. A bad frame returns before anything is
                    // written, so a partial read leaves the file untouched.
                    var record = (await Link.ReadAsync(total.Value.ProtocolId, total.Value.RequestId, token))
                        .Bind(r => r.Result).Sequence(GetAdvancedResponse)
                        .Ensure(r => r.IsValid && r.CommandId == CommandId.Record, "Record was not valid");
                    if (record.IsFailure)
                        return record;
                    records.Add(GetRecord(record.Value).ToString());
                }

                // WriteAllLines replaces any existing file with one line per record.
                File.WriteAllLines(fileInfo.FullName, records);
                // Removal is asked for only after the file has been written.
                if (!DoRemove())
                    return Result.Ok();

                var remove = GetRemoveCommand();
                return remove.IsFailure ? remove : await AdvancedReadInternal(remove.Value.ProtocolId, remove.Value.RequestId, token)
                    .Ensure(r => r.IsValid && r.CommandId == CommandId.RemoveRecordsAck, "Response was not valid");
            }
        }

        /// <summary>
        /// The tunnel's reply must hold an AdvancedResponse or IncompleteAdvancedResponse; any
        /// other data fails with a message naming its type. Both accepted kinds are treated as a
        /// ResponseRecord, whose Result GetAdvancedResponse turns into the AdvancedResponse.
        /// </summary>
        protected async Task<Result<AdvancedResponse>> AdvancedReadInternal(byte[] protocolId, byte[] requestId, CancellationToken token)
        {
            var responseBase = Response<ResponseBase>.From(await Link.Tunnel(protocolId, requestId, token), new InvalidResponseException());

            return !(responseBase.Value.Data is AdvancedResponse) && !(responseBase.Value.Data is IncompleteAdvancedResponse)
                ? Result<AdvancedResponse>.Fail($"Invalid response, got {responseBase.Value.Data.GetType()}") 
                : ((ResponseRecord)responseBase.Value.Data).Result.WithException(() => new InvalidResponseException()).Sequence(r => GetAdvancedResponse(r));
        }
    }
}
