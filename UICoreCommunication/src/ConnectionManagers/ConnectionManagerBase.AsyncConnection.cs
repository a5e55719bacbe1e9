/*
 * Connection steps of the connection manager. Each holds _semaphore for the whole call, so only
 * one of them uses the link at a time, and releases it in finally even when an exception is
 * thrown. They wrap the internal steps for reading device info from the open link or from a given
 * port, connecting and disconnecting.
 */
using System.Threading;
using System.Threading.Tasks;
using log4net;
using SerialPortWrapper.Interfaces;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Interfaces;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : IConnectionManager
        where TConnectionManager : class, new()
        where TLink : ILink, new()
    {
        #region Internal methods

        protected async Task<Result<DeviceInfo>> GetDeviceInfoAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync();

            try
            {
                return await GetDeviceInfoInternal(cancellationToken);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Reads device info from the named port under the same lock as the other link operations.
        /// </summary>
        protected async Task<Result<DeviceInfo>> GetDeviceInfoFromPortAsync(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync();

            try
            {
                return await GetDeviceInfoFromPortInternal(target, cancellationToken);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Opens the link to target, runs the connect handshake, then reads device info. A failure
        /// in any of these steps closes the link before the failure is returned.
        /// </summary>
        protected async Task<Result<DeviceInfo>> ConnectAsync(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync();

            try
            {
                return await Link.OpenConnection(target, cancellationToken)
                    .OnSuccess(() => InternalConnect(cancellationToken))
                    .OnSuccess(() => GetDeviceInfoInternal(cancellationToken))
                    .OnFailure(() => Link.Close());
            }
            finally
            {
                _semaphore.Release();
            }
        }

        protected async Task<Result> DisconnectAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync();

            try
            {
                // OnBoth closes the link whether the disconnect succeeded or failed.
                return await InternalDisconnect(cancellationToken).OnBoth(info => Link.Close());
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion
    }
}
