/*
 * Runs single-request device commands on the link. Each public method opens the link connection
 * and sends one request. It then checks that the reply is an AdvancedResponse carrying the
 * expected command id. The connection is closed through OnFailure when a step fails, and through
 * the final Bind after success. The private helpers turn raw response bytes into typed values such
 * as status lists, keyword, SIM and device info, and echoed counts; the keyword, SIM, parameter
 * and unlock methods use them. The static Log and Lock are shared class-wide, and Lock guards the
 * creation of the Current singleton.
 */
using SerialPortWrapper.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Extensions;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : IConnectionManager where TConnectionManager : class, new()
        where TLink : ILink, new()
    {
        /// <summary>
        /// Class-wide log4net logger. Connect uses it for failed info probes and failed
        /// disconnects, and OnLogEnabled uses it to record that the device log was switched back
        /// on.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each
        /// TConnectionManager/TLink pairing has its own lock object. Current uses it so that only
        /// one instance is built.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Steps run in order: get the connection, send the status request, require an
        /// AdvancedResponse, require IsValid and CommandId.StatusData, then decode with
        /// GetStatusData. The first failing step's text becomes the result's error.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> GetInternalDeviceStatus(CancellationToken cancellationToken)
        {
            // An exception thrown by the device call is caught by Result.Try, and its full
            // ToString text, stack trace included, becomes the failure message.
            return (await Link.GetConnection(cancellationToken))
                .Bind(() => Result.Try(() => Link.DeviceGetStatus(cancellationToken), exception => exception.ToString()))
                .Bind(response => response.Ensure(r => r is AdvancedResponse, "Failed - received invalid response"))
                .Bind(response => response.Ensure(
                    r => r.IsValid && r.CommandId == CommandId.StatusData, "Response was not valid"))
                .Bind(GetStatusData)
                .OnFailure(() => Link.CloseConnection())
                .Bind(_ => Link.CloseConnection());
        }

        /// <summary>
        /// Virtual so a subclass can replace it. Success only means the device answered with the
        /// FormatSdAck id; no payload is returned.
        /// </summary>
        public virtual async Task<Result> FormatMicroSd(CancellationToken cancellationToken)
        {
            return (await Link.GetConnection(cancellationToken))
                .Bind(() => Result.Try(() => Link.DeviceFormatMicroSd(cancellationToken), exception => exception.ToString()))
                .Bind(response => response.Ensure(r => r is AdvancedResponse, "Failed - received invalid response"))
                .Bind(response => response.Ensure(
                    r => r.IsValid && r.CommandId == CommandId.FormatSdAck, "Response was not valid"))
                .OnFailure(() => Link.CloseConnection())
                .Bind(() => Link.CloseConnection());
        }

        /// <summary>
        /// Returns the AdvancedResponse's GetValue bytes undecoded. The cast to AdvancedResponse
        /// follows the earlier `is AdvancedResponse` check in the same chain.
        /// </summary>
        public async Task<Result<byte[]>> GetActualLlsIds(CancellationToken cancellationToken)
        {
            return (await Link.GetConnection(cancellationToken))
                .Bind(() => Result.Try(() => Link.DeviceGetActualLlsIds(cancellationToken), exception => exception.ToString()))
                .Bind(response => response.Ensure(r => r is AdvancedResponse, "Failed - received invalid response"))
                .Bind(response => response.Ensure(
                    r => r.IsValid && r.CommandId == CommandId.RequestLlsResponse, "Response was not valid"))
                .Bind(response => Result.Ok(((AdvancedResponse) response).GetValue))
                .OnFailure(() => Link.CloseConnection())
                .Bind(_ => Link.CloseConnection());
        }

        /// <summary>
        /// The four reset methods differ only in the link call and the expected ack id. For
        /// example, a ResetReceivedDataAck arriving in answer to ResetSentData fails with "Response
        /// was not valid".
        /// </summary>
        public async Task<Result> ResetSentData(CancellationToken cancellationToken)
        {
            return (await Link.GetConnection(cancellationToken))
                .Bind(() => Result.Try(() => Link.ResetSentData(cancellationToken), exception => exception.ToString()))
                .Bind(response => response.Ensure(r => r is AdvancedResponse, "Failed - received invalid response"))
                .Bind(response => response.Ensure(r =>
                        r.IsValid && r.CommandId == CommandId.ResetSentDataAck,
                    "Response was not valid"
                ))
                .OnFailure(() => Link.CloseConnection())
                .Bind(() => Link.CloseConnection());
        }

        public async Task<Result> ResetReceivedData(CancellationToken cancellationToken)
        {
            return (await Link.GetConnection(cancellationToken))
                .Bind(() => Result.Try(() => Link.ResetReceivedData(cancellationToken), exception => exception.ToString()))
                .Bind(response => response.Ensure(r => r is AdvancedResponse, "Failed - received invalid response"))
                .Bind(response => response.Ensure(
                    r => r.IsValid && r.CommandId == CommandId.ResetReceivedDataAck,
                    "Response was not valid"
                ))
                .OnFailure(() => Link.CloseConnection())
                .Bind(() => Link.CloseConnection());
        }

        public async Task<Result> ResetSentSms(CancellationToken token)
        {
            return (await Link.GetConnection(token))
                .Bind(() => Result.Try(() => Link.ResetSentSms(token), exception => exception.ToString()))
                .Bind(response => response.Ensure(r => r is AdvancedResponse, "Failed - received invalid response"))
                .Bind(response => response.Ensure(r =>
                        r.IsValid && r.CommandId == CommandId.ResetSentSmsAck,
                    "Response was not valid"
                ))
                .OnFailure(() => Link.CloseConnection())
                .Bind(() => Link.CloseConnection());
        }

        public async Task<Result> ResetReceivedSms(CancellationToken token)
        {
            return (await Link.GetConnection(token))
                .Bind(() => Result.Try(() => Link.ResetReceivedSms(token), exception => exception.ToString()))
                .Bind(response => response.Ensure(r => r is AdvancedResponse, "Failed - received invalid response"))
                .Bind(response => response.Ensure(r =>
                        r.IsValid && r.CommandId == CommandId.ResetReceivedSmsAck,
                    "Response was not valid"
                ))
                .OnFailure(() => Link.CloseConnection())
                .Bind(() => Link.CloseConnection());
        }

        /// <summary>
        /// Always returns Ok and adds no checks of its own, so the caller must already have
        /// validated the response, as GetInternalDeviceStatus does before calling it.
        /// </summary>
        private Result<List<ResponseValue>> GetStatusData(AdvancedResponse response)
        {
            var statusDataResponse = new StatusDataResponse(response.Bytes);
            return Result.Ok(statusDataResponse.GetValues());
        }

        /// <summary>
        /// Reads AdditionalResponses from the bytes decoded as an AckResponse and always returns
        /// Ok.
        /// </summary>
        private Result<int> GetAdditionalResponsesCount(AdvancedResponse response)
        {
            var ackResponse = new AckResponse(response.Bytes);
            return Result.Ok(ackResponse.AdditionalResponses);
        }

        private Maybe<AdvancedResponse> GetAdvancedResponse(ResponseBase response)
        {
            // Frames shorter than 14 bytes give null, which becomes an empty Maybe. A 10-byte
            // reply, for example, makes SendAdvancedCommand fail with "Invalid response".
            return response.Bytes.Length >= 14
                ? new AdvancedResponse(response.Bytes)
                : null;
        }

        /// <summary>
        /// Builds the typed SIM response from the raw bytes and returns its decoded values. The
        /// return type is Maybe, so any failed step yields no value and its error text is lost.
        /// </summary>
        private Maybe<SimOperationInfo> GetSimOperationInfoValues(ResponseBase response) =>
            response.ToResult()
                .OnSuccess(responseDefault => new SimOperationResponse(responseDefault.Bytes))
                .Ensure(infoResponse => infoResponse != null, "Conversion failed")
                .OnSuccess(infoResponse => infoResponse.GetResponseValues());

        /// <summary>
        /// Same shape as the SIM decoder, but for keyword replies. ParseKeywordInfo uses it for the
        /// keyword change and unlock exchanges.
        /// </summary>
        private Maybe<KeywordInfo> GetKeywordInfo(ResponseBase response) =>
            response.ToResult()
                .OnSuccess(responseDefault => new KeywordResponse(responseDefault.Bytes))
                .Ensure(infoResponse => infoResponse != null, "Conversion failed")
                .OnSuccess(infoResponse => infoResponse.GetResponseValues());

        /// <summary>
        /// Same shape again, decoding the bytes through InfoResponse into DeviceInfo.
        /// </summary>
        private Maybe<DeviceInfo> GetInfoValues(ResponseBase response) =>
            response.ToResult()
                .OnSuccess(responseDefault => new InfoResponse(responseDefault.Bytes))
                .Ensure(infoResponse => infoResponse != null, "Conversion failed")
                .OnSuccess(infoResponse => infoResponse.GetResponseValues());

        /// <summary>
        /// Unlike the other decoders, this one first requires the response to be a ResponseDefault.
        /// Any other subtype is cast to null and stops with "Corrupted response" before decoding.
        /// </summary>
        private Maybe<List<ResponseValue>> GetParameters(ResponseBase response)
        {
            return response.ToResult()
                .OnSuccess(result => result as ResponseDefault)
                .Ensure(responseDefault => responseDefault != null, "Corrupted response")
                .OnSuccess(responseDefault => new ReadConfigurationResponse(responseDefault.Bytes))
                .Ensure(readConfigurationResponse => readConfigurationResponse != null, "Conversion failed")
                .OnSuccess(readConfigurationResponse => readConfigurationResponse.GetResponseValues());
        }

        /// <summary>
        /// Takes the first decoded value and parses its text as an int; for example, a first value
        /// "5" gives 5. int.Parse is not guarded, so non-numeric text raises FormatException.
        /// WriteParameters compares the number with the batch's ParameterCount.
        /// </summary>
        private Result<int> GetSetParametersValue(ResponseBase response)
        {
            return response.ToResult()
                .OnSuccess(responseDefault => new SetParametersResponse(responseDefault.Bytes))
                .Ensure(setParametersResponse => setParametersResponse != null, "Conversion failed")
                .OnSuccess((setParametersResponse => setParametersResponse.GetResponseValues().ToResult("No response")))
                .OnSuccess(responsevalues => responsevalues.FirstOrDefault().Value)
                .OnSuccess(value => int.Parse(value.ToString()));
        }

        /// <summary>
        /// Parses the store reply the same way as the set-parameters reply. WriteParameters treats
        /// a parsed 0 as a failed save.
        /// </summary>
        private Result<int> GetStoreConfigurationValue(ResponseBase response)
        {
            return response.ToResult()
                .OnSuccess(responseDefault => new StoreConfigurationResponse(responseDefault.Bytes))
                .Ensure(storeConfigurationResponse => storeConfigurationResponse != null, "Conversion failed")
                .OnSuccess((storeConfigurationResponse => storeConfigurationResponse.GetResponseValues().ToResult("No response")))
                .OnSuccess(responsevalues => responsevalues.FirstOrDefault().Value)
                .OnSuccess(value => int.Parse(value.ToString()));
        }
    }
}
