/*
 * Base for connection managers that reach one device through a single TLink, built in the
 * constructor. Each concrete manager type is exposed as a lazily created singleton. Most public
 * operations use an open link directly; otherwise they first run Connect, which opens the link for
 * the subclass's ConnectionType and confirms a device with an AT info query. The AT exchanges that
 * enter _semaphore run one at a time. IsBusy is raised around longer operations, usually followed
 * by a 20 ms pause before work starts. Some keyword and SIM operations call ResetToDefault after
 * particular successful outcomes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using SerialPortWrapper;
using SerialPortWrapper.Response;
using SerialPortWrapper.Interfaces;

using Jalterex.Functional;
using Jalterex.PortableStuff.Constants;
using Jalterex.Firmware.Functions.AT;

using UI.Core.Enums;
using UI.Core.Helpers;
using UI.Core.Factory.DynamicProperties;

using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : IConnectionManager
        where TConnectionManager : class, new()
        where TLink : ILink, new()
    {
        #region Singleton

        private static TConnectionManager _current;

        /// <summary>
        /// Double-checked creation. The unlocked first read returns an existing instance without
        /// taking Lock. The second check inside Lock stops two threads that both saw null from each
        /// building an instance. The new() constraint on TConnectionManager allows construction
        /// here.
        /// </summary>
        public static TConnectionManager Current
        {
            get
            {
                if (_current != null)
                    return _current;

                lock (Lock)
                {
                    // Without this re-check, a thread that waited on Lock would replace the
                    // instance another thread had just created.
                    if (_current == null)
                        _current = new TConnectionManager();
                }

                return _current;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Count 1 makes it an async mutex per manager instance. It is taken either by
        /// WaitAsync/Release pairs or by the disposable scope EnterAsync returns.
        /// </summary>
        private readonly AsyncSemaphore _semaphore = new AsyncSemaphore(1);

        #endregion

        #region Events

        /// <summary>
        /// Starts with an empty handler, so invoking it needs no null check. The event's add and
        /// remove only combine and remove delegates.
        /// </summary>
        private TransmissionEventHandler onTransmissionStateChanged = (sender, transmission) => { };

        public event TransmissionEventHandler OnTransmissionStateChanged
        {
            add { onTransmissionStateChanged += value; }
            remove { onTransmissionStateChanged -= value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read limit the subclass supplies. Every timed read in the manager passes it to
        /// ExecuteWithTimeout.
        /// </summary>
        public abstract int Timeout { get; }
        /// <summary>
        /// Built once in the constructor through TLink's new() constraint. Everything else reads
        /// it; the setter is private.
        /// </summary>
        public TLink Link { get; private set; }
        public abstract ConnectionType ConnectionType { get; }

        #endregion

        #region Constructors

        protected ConnectionManagerBase()
        {
            Link = new TLink();
        }

        #endregion

        #region Connect/Disconnect

        /// <summary>
        /// Opens the link as its ConnectionType requires. Serial and Bluetooth open synchronously,
        /// while the TCP and UDP families open asynchronously with the caller's token. Debug counts
        /// as connected without touching the link, and Usb or any unlisted type fails. In every
        /// case that opens, an already open link counts as success.
        /// </summary>
        private async Task<Result> InternalConnect(CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError("Unknown connection type");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    // The connection name is rebuilt from LetterSymbol.COM and Link.Name before
                    // the IsOpen check, so it follows the current Name even when the port is
                    // already open.
                    Link.ConnectionName = string.Concat(LetterSymbol.COM, Link.Name);
                    
                    if (Link.IsOpen)
                        return Result.Success();

                    return Link.TryOpen(Link) ? Result.Success() : Result.CreateError("Failed to open COM port");
                }
                case ConnectionType.Debug:
                    return Result.Success();
                case ConnectionType.Usb:
                    return Result.CreateError($"This type of connection is not supported yet");
                case ConnectionType.Tcp:
                case ConnectionType.TcpJson:
                case ConnectionType.TcpNavi:
                case ConnectionType.TcpNaviRaw:
                case ConnectionType.TcpNaviJson:
                {
                    if (Link.IsOpen)
                        return Result.Success();

                    return await Link.TryOpenAsync(cancellationToken);
                }
                case ConnectionType.Udp:
                case ConnectionType.UdpJson:
                case ConnectionType.UdpNavi:
                case ConnectionType.UdpNaviRaw:
                case ConnectionType.UdpNaviJson:
                {
                    if (Link.IsOpen)
                        return Result.Success();

                    return await Link.TryOpenAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Mirror of InternalConnect: a link that is already closed counts as success. For serial
        /// and Bluetooth, TryClose returns an error text, and null means it closed.
        /// </summary>
        private async Task<Result> InternalDisconnect(CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError("Unknown connection type");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    if (!Link.IsOpen)
                        return Result.Success();

                    var error = Link.TryClose();
                    return error != null ? Result.CreateError(error) : Result.Success();
                }
                case ConnectionType.Debug:
                    return Result.Success();
                case ConnectionType.Usb:
                    return Result.CreateError($"This type of connection is not supported yet");
                case ConnectionType.Tcp:
                case ConnectionType.TcpJson:
                case ConnectionType.TcpNavi:
                case ConnectionType.TcpNaviRaw:
                case ConnectionType.TcpNaviJson:
                {
                    if (!Link.IsOpen)
                        return Result.Success();

                    return await Link.TryCloseAsync(cancellationToken);
                }
                case ConnectionType.Udp:
                case ConnectionType.UdpJson:
                case ConnectionType.UdpNavi:
                case ConnectionType.UdpNaviRaw:
                case ConnectionType.UdpNaviJson:
                {
                    if (!Link.IsOpen)
                        return Result.Success();

                    return await Link.TryCloseAsync(cancellationToken);
                }
            }
        }

        #endregion

        #region Device information

        /// <summary>
        /// When the link is closed, Connect opens it and also returns the decoded info, so no
        /// second query is needed.
        /// </summary>
        public virtual async Task<Result<DeviceInfo>> GetDeviceInfo(CancellationToken cancellationToken)
        {
            if (Link.IsOpen)
                return await GetDeviceInfoInternal(cancellationToken);

            return await Connect(Link.Name, cancellationToken);
        }

        private async Task<Result<DeviceInfo>> GetDeviceInfoInternal(CancellationToken cancellationToken)
        {
            // Holds the semaphore for the whole AT info exchange, then decodes the InfoResponse
            // into DeviceInfo.
            using (await _semaphore.EnterAsync())
                return await AT.Info().ExecuteAsync<InfoResponse>(Link, cancellationToken)
                        .Convert(response => response.ToMaybe().Convert(r => r.GetResponseValues()));
        }

        /// <summary>
        /// Raises IsBusy around the query. The 20 ms pause is not tied to cancellationToken, so
        /// cancelling does not shorten it.
        /// </summary>
        public virtual async Task<Result<DeviceInfo>> GetDeviceInfoFromPort(string target, CancellationToken cancellationToken)
        {
            if (target == null)
                return null;

            Link.IsBusy = true;
            await Task.Delay(20);
            var result = await GetDeviceInfoFromPortInternal(target, cancellationToken);
            Link.IsBusy = false;

            return result;
        }

        private async Task<Result<DeviceInfo>> GetDeviceInfoFromPortInternal(string target, CancellationToken cancellationToken)
        {
            // An open link is reused only while Availability is Available. Otherwise Connect runs,
            // which also closes the link first if it is open on a different target.
            if (Link.IsOpen && Link.Availability == WrapperAvailability.Available)
                return await GetDeviceInfoInternal(cancellationToken);

            return await Connect(target, cancellationToken);
        }

        #endregion

        #region Connect

        /// <summary>
        /// Switches the link to target, opens it, and then proves a device answers with a
        /// synchronous AT info command under the semaphore. On failure it disconnects and returns
        /// the error; on success it returns the decoded DeviceInfo. IsBusy is cleared on every
        /// return.
        /// </summary>
        public async Task<Result<DeviceInfo>> Connect(string target, CancellationToken cancellationToken)
        {
            // For example, if the link is open on COM3 and target is COM5, COM3 is closed before
            // the name changes. Calling Connect with the current name keeps the open port.
            if (Link.IsOpen && Link.Name != target)
                await InternalDisconnect(cancellationToken);
            Link.Name = target;
            Link.IsBusy = true;
            await Task.Delay(20);
            var connected = await InternalConnect(cancellationToken);
            
            // A failed open clears IsBusy before returning, so the link is not left marked busy.
            if (!connected.IsSuccess)
            {
                Link.IsBusy = false;
                return Result.CreateError(connected);
            }

            using (await _semaphore.EnterAsync())
            {
                // The info command is executed synchronously inside Result.Try. An exception is
                // logged and becomes a connection-type-specific message, for example "No device
                // found on COM5" for serial or Bluetooth.
                var infoResult = await Result.Try(() => AT.Info().Execute<InfoResponse>(Link), ex =>
                {
                    Log.Error("Failed to execute Info", ex);
                    switch (ConnectionType)
                    {
                        default:
                            return Result.CreateError($"Unknown connection type: {ConnectionType}");
                        case ConnectionType.Debug:
                            return Result.CreateError("No device found");
                        case ConnectionType.Serial:
                        case ConnectionType.BlueTooth:
                            return Result.CreateError($"No device found on {target}");
                    }
                });

                // A failed probe closes the link again. If that close fails, its error is logged,
                // a 20 ms pause follows, and the original info error is still what gets returned.
                if (!infoResult.IsSuccess)
                {
                    var disconnectResult = await Disconnect(target, cancellationToken);
                    if (!disconnectResult.IsSuccess)
                    {
                        Log.ErrorFormat("Failed to disconnect link on connect: {0}", disconnectResult.Error);
                        await Task.Delay(20);
                    }

                    Link.IsBusy = false;
                    return Result.CreateError(infoResult);
                }

                // A response that decodes to nothing becomes "Failed to create ObjectInfo on
                // <target>"; a decoded value becomes a successful DeviceInfo result.
                var result = infoResult.MapSuccess(response => response.ToMaybe().Convert(r => r.GetResponseValues())).Convert(info =>
                    info.Convert<DeviceInfo, Result<DeviceInfo>>(r => Result.Success(r),
                        () => Result.CreateError($"Failed to create ObjectInfo on {target}")));

                Link.IsBusy = false;
                return result;
            }
        }

        #endregion

        #region Disconnect

        /// <summary>
        /// Closes the current Link through InternalDisconnect while holding the semaphore.
        /// </summary>
        public virtual async Task<Result> Disconnect(string target, CancellationToken cancellationToken)
        {
            using (await _semaphore.EnterAsync())
                return await InternalDisconnect(cancellationToken);
        }

        #endregion

        #region UploadConfiguration

        /// <summary>
        /// Uploads the configuration from the device, connecting first when the link is closed. A
        /// failed connect is passed back as this result's error.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> ReadConfiguration(CancellationToken cancellationToken)
        {
            if (Link.IsOpen)
                return await ConfigurationOperations.UploadConfiguration(Link, cancellationToken);

            var connectResult = await Connect(Link.Name, cancellationToken);
            if (!connectResult.IsSuccess)
                return Result.CreateError(connectResult);

            return await ConfigurationOperations.UploadConfiguration(Link, cancellationToken);
        }

        #endregion

        #region StoreConfiguration

        /// <summary>
        /// Virtual so subclasses can replace it. IsBusy stays raised for the whole store and is
        /// cleared on each of the three return paths.
        /// </summary>
        public virtual async Task<Result> StoreConfiguration(List<ITrackItem> propertyEntries, CancellationToken cancellationToken)
        {
            Link.IsBusy = true;
            await Task.Delay(20);

            if (Link.IsOpen)
            {
                var storeResult = await ConfigurationOperations.StoreConfiguration(Link, propertyEntries, cancellationToken);
                Link.IsBusy = false;
                return storeResult;
            }

            var connectResult = await Connect(Link.Name, cancellationToken);
            if (!connectResult.IsSuccess)
            {
                Link.IsBusy = false;
                return Result.CreateError(connectResult);
            }

            var result = await ConfigurationOperations.StoreConfiguration(Link, propertyEntries, cancellationToken);
            Link.IsBusy = false;
            return result;
        }

        #endregion

        #region SIM

        /// <summary>
        /// A successful result with null info becomes an error naming the connection type. When a
        /// SIM is present and its PinState is Ready or Disabled, ResetToDefault runs afterwards,
        /// and its result does not change what is returned.
        /// </summary>
        public virtual async Task<Result<SimOperationInfo>> SimPinOperation(string port, string operationCode, string currentPin, string newPin,  CancellationToken cancellationToken)
        {
            Link.IsBusy = true;
            await Task.Delay(20);
            
            var result = await InternalSimPin(operationCode, currentPin, newPin, cancellationToken);
            Link.IsBusy = false;

            if (!result.IsSuccess)
                return result;

            var info = result.Value;
            if (info == null)
                return Result.CreateError<SimOperationInfo>($"{ConnectionType} isSimPresent null");

            if (info.IsSim && (info.PinState == PinState.Ready || info.PinState == PinState.Disabled))
                await ResetToDefault(cancellationToken);

            return result;
        }

        /// <summary>
        /// Only serial and Bluetooth are handled. An open link whose Availability is not Available
        /// fails at once with "&lt;name&gt; is busy" instead of waiting; a closed link is connected
        /// first.
        /// </summary>
        private async Task<Result<SimOperationInfo>> InternalSimPin(string operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError<SimOperationInfo>($"This Manager does not support this type of connection {ConnectionType}");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    if (Link.IsOpen)
                        return Link.Availability == WrapperAvailability.Available
                            ? await SimOperationSerial(operationCode, currentPin, newPin, cancellationToken)
                            : Result.CreateError<SimOperationInfo>($"{Link.Name} is busy");

                    var connectResult = await Connect(Link.Name, cancellationToken);
                    if (!connectResult.IsSuccess)
                        return Result.CreateError<SimOperationInfo>(connectResult);

                    return await SimOperationSerial(operationCode, currentPin, newPin, cancellationToken);
                }
            }
        }

        private async Task<Result<SimOperationInfo>> SimOperationSerial(string operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            // Runs the AT SIM PIN command synchronously, outside the semaphore; Result.Try turns
            // an exception into a failed result. The reply is decoded into a Maybe of
            // SimOperationInfo, and the second lambda on the next line supplies a new
            // SimOperationInfo for the empty case.
            var result = await Result.Try(() => AT.SimPin(operationCode, currentPin, newPin).Execute<SimOperationResponse>(Link)).Map(response => response.ToMaybe().Convert(r => r.GetResponseValues()));
            return result.Convert<Maybe<SimOperationInfo>, Result<SimOperationInfo>>(maybe => Result.Success(maybe.Value), () => new SimOperationInfo());
        }

        #endregion

        #region Keywords

        /// <summary>
        /// Only serial and Bluetooth are supported. Device defaults are reset only when the reply
        /// reports KeywordStatus.Set.
        /// </summary>
        public async Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError<KeywordInfo>($"This Manager does not support this type of connection {ConnectionType}");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    Link.IsBusy = true;
                    var result = await InternalSetKeyword(keyword, keywordRepeat, cancellationToken);
                    Link.IsBusy = false;

                    if (result.IsSuccess && result.Value.KeywordStatus == KeywordStatus.Set)
                        await ResetToDefault(cancellationToken);
                    return result;
                }
            }
        }

        private async Task<Result<KeywordInfo>> InternalSetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            var result = await Result.Try(() => AT.Keyword(keyword, keywordRepeat).Execute<KeywordResponse>(Link)).Map(response => response.ToMaybe().Convert(r => r.GetResponseValues()));
            // The fallback lambda supplies KeywordInfo(false, KeywordStatus.NotSupported) instead
            // of an error text when nothing decodes.
            return result.Convert<Maybe<KeywordInfo>, Result<KeywordInfo>>(maybe => Result.Success(maybe.Value), () => new KeywordInfo(false, KeywordStatus.NotSupported));
        }

        /// <summary>
        /// Accepts any connection type, unlike UnlockDevice, which sends the same keyword command
        /// only over serial and Bluetooth. A reply with IsUnlocked set triggers ResetToDefault.
        /// </summary>
        public async Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            var result = await InternalEnterKeyword(keyword, cancellationToken);
            Link.IsBusy = false;

            if (result.IsSuccess && result.Value.IsUnlocked)
                await ResetToDefault(cancellationToken);
            
            return result;
        }

        /// <summary>
        /// Queries an open link directly. Otherwise it connects to Link.Name first and discards the
        /// DeviceInfo that Connect returns.
        /// </summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            return Link != null && Link.IsOpen
                    ? await GetKeywordStatusInternal(cancellationToken)
                    : await Connect(Link.Name, cancellationToken).OnSuccess(_ => GetKeywordStatusInternal(cancellationToken));
        }

        /// <summary>
        /// Sets DisableLog and IsBusy, then queries, connecting to target when the link is closed.
        /// Afterwards it closes the link for serial, Bluetooth and every TCP and UDP type, and
        /// leaves Debug and Usb as they are.
        /// </summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken)
        {
            if (target == null)
                return null;

            Link.DisableLog = disableLog;
            Link.IsBusy = true;
            await Task.Delay(20);
            var result = Link != null && Link.IsOpen
                    ? await GetKeywordStatusInternal(cancellationToken)
                    : await Connect(target, cancellationToken).OnSuccess(_ => GetKeywordStatusInternal(cancellationToken));

            switch (ConnectionType)
            {
                default:
                    Link.IsBusy = false;
                    break;
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                    await Link.TryCloseAsync(cancellationToken);
                    break;
                case ConnectionType.Debug:
                case ConnectionType.Usb:
                    break;
                case ConnectionType.Tcp:
                case ConnectionType.TcpJson:
                case ConnectionType.TcpNavi:
                case ConnectionType.TcpNaviRaw:
                case ConnectionType.TcpNaviJson:
                case ConnectionType.Udp:
                case ConnectionType.UdpJson:
                case ConnectionType.UdpNavi:
                case ConnectionType.UdpNaviRaw:
                case ConnectionType.UdpNaviJson:
                    await Link.TryCloseAsync(cancellationToken);
                    break;
            }

            // Cleared here for every type, so the default branch's earlier clear makes no
            // difference to the outcome.
            Link.IsBusy = false;
            return result;
        }

        /// <summary>
        /// Sends the AT keyword query with no arguments under the semaphore. An empty decode fails
        /// with "Failed to get KeywordStatus".
        /// </summary>
        private async Task<Result<KeywordInfo>> GetKeywordStatusInternal(CancellationToken cancellationToken)
        {
            using (await _semaphore.EnterAsync())
            {
                return await Result.Try(() => AT.Keyword().Execute<KeywordResponse>(Link)).Map(response => response.ToMaybe().Convert(r => r.GetResponseValues())).Convert(status =>
                        status.Convert<KeywordInfo, Result<KeywordInfo>>(value => Result.Success(value),
                            () => Result.CreateError("Failed to get KeywordStatus")));
            }
        }

        /// <summary>
        /// Removal sends the keyword command with two empty strings. ResetToDefault follows only
        /// when the status comes back as NotSet.
        /// </summary>
        public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError<KeywordInfo>($"This Manager does not support this type of connection {ConnectionType}");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    Link.IsBusy = true;
                    var result = await InternalRemoveKeyword(cancellationToken);
                    Link.IsBusy = false;

                    if (result.IsSuccess && result.Value.KeywordStatus == KeywordStatus.NotSet)
                        await ResetToDefault(cancellationToken);

                    return result;
                }
            }
        }

        /// <summary>
        /// Passes the old keyword followed by the new keyword twice. No reset follows a change.
        /// </summary>
        public async Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError<KeywordInfo>($"This Manager does not support this type of connection {ConnectionType}");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    Link.IsBusy = true;
                    var result = await InternalChangeKeyword(oldKeyword, newKeyword, cancellationToken);
                    Link.IsBusy = false;
                    return result;
                }
            }
        }

        /// <summary>
        /// Reuses an open link whose Availability is Available. Otherwise it connects to target
        /// first, and a connect failure returns that error text.
        /// </summary>
        public async Task<Result<string>> GetUnlockCode(string target, CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError<string>($"This Manager does not support this type of connection {ConnectionType}");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    if (Link.IsOpen && Link.Availability == WrapperAvailability.Available)
                        return await GetKeywordUnlockCode(target, cancellationToken);

                    var connectResult = await Connect(target, cancellationToken);
                    return connectResult.IsSuccess ? await GetKeywordUnlockCode(target, cancellationToken) : Result.CreateError<string>(connectResult.Error);
                }
            }
        }

        /// <summary>
        /// Sends the code through the same keyword-entry exchange as EnterKeyword, but only over
        /// serial and Bluetooth and without a reset afterwards.
        /// </summary>
        public async Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError<KeywordInfo>($"This Manager does not support this type of connection {ConnectionType}");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    Link.IsBusy = true;
                    var result = await InternalEnterKeyword(code, cancellationToken);
                    Link.IsBusy = false;
                    return result;
                }
            }
        }

        /// <summary>
        /// The keyword entry, removal and change exchanges share one shape: an AT keyword command
        /// under the semaphore, decoding of the reply, and a fixed error text when nothing decodes.
        /// </summary>
        private async Task<Result<KeywordInfo>> InternalEnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            using (await _semaphore.EnterAsync())
            {
                var result = await Result.Try(() => AT.Keyword(keyword).Execute<KeywordResponse>(Link)).Map(response => response.ToMaybe().Convert(r => r.GetResponseValues()));

                return result.Convert<Maybe<KeywordInfo>, Result<KeywordInfo>>(value => Result.Success(value.Value),
                    () => Result.CreateError("Failed to Enter Keyword"));
            }
        }

        private async Task<Result<KeywordInfo>> InternalRemoveKeyword(CancellationToken cancellationToken)
        {
            using (await _semaphore.EnterAsync())
            {
                var result = await Result.Try(() => AT.Keyword(string.Empty, string.Empty).Execute<KeywordResponse>(Link)).Map(response => response.ToMaybe().Convert(r => r.GetResponseValues()));
                return result.Convert<Maybe<KeywordInfo>, Result<KeywordInfo>>(value => Result.Success(value.Value),
                    () => Result.CreateError("Failed to Remove Keyword"));
            }
        }

        private async Task<Result<KeywordInfo>> InternalChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken)
        {
            using (await _semaphore.EnterAsync())
            {
                var result = await Result.Try(() => AT.Keyword(oldKeyword, newKeyword, newKeyword).Execute<KeywordResponse>(Link)).Map(response => response.ToMaybe().Convert(r => r.GetResponseValues()));
                return result.Convert<Maybe<KeywordInfo>, Result<KeywordInfo>>(value => Result.Success(value.Value), () => Result.CreateError("Failed to Change Keyword"));
            }
        }

        /// <summary>
        /// Virtual so subclasses can replace it. IsBusy is raised for the duration of the default
        /// reset.
        /// </summary>
        public virtual async Task<Result> ResetToDefault(CancellationToken cancellationToken)
        {
            Link.IsBusy = true;
            var result = await InternalSimDefault(cancellationToken);
            Link.IsBusy = false;
            return result;
        }

        /// <summary>
        /// Only serial and Bluetooth send the AT SIM default command. A closed link is connected
        /// first, and a connect failure is returned instead.
        /// </summary>
        private async Task<Result> InternalSimDefault(CancellationToken cancellationToken)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError<KeywordInfo>($"This Manager does not support this type of connection {ConnectionType}");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    if (Link.IsOpen)
                        return await Result.Try(() => AT.SimDefault().Execute(Link));

                    var connectResult = await Connect(Link.Name, cancellationToken);
                    return connectResult.IsSuccess
                            ? await Result.Try(() => AT.SimDefault().Execute(Link))
                            : Result.CreateError(connectResult);
                }
            }
        }

        #endregion

        #region Records

        /// <summary>
        /// Only serial and Bluetooth are supported. The file is handed to ReadRecordsInternal over
        /// the current Link, which is connected to Link.Name first when closed.
        /// </summary>
        public async Task<Result> ReadRecords(string port, System.IO.FileInfo fileInfo, CancellationToken token)
        {
            switch (ConnectionType)
            {
                default:
                    return Result.CreateError($"This Manager does not support this type of connection {ConnectionType}");
                case ConnectionType.Serial:
                case ConnectionType.BlueTooth:
                {
                    if (Link.IsOpen)
                        return await ReadRecordsInternal(fileInfo, token);

                    var connectResult = await Connect(Link.Name, token);
                    return connectResult.IsSuccess ? await ReadRecordsInternal(fileInfo, token) : Result.CreateError(connectResult.Error);
                }
            }
        }

        #endregion
    }
}
