/*
 * Keyword and connection-opening exchanges that write a command to Link and read one reply. Each
 * holds the shared _semaphore for its whole run, so none of them overlaps another holder on the
 * link. Reads are bounded by Timeout and by the caller's token, and replies are decoded into
 * KeywordInfo. OpenConnection can place the keyword status query between a disable-log and an
 * enable-log command.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using SerialPortWrapper.Response;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Interfaces;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : 
        IConnectionManager where TConnectionManager : class, new()
        where TLink : SerialPortWrapper.Interfaces.ILink, new()
    {
        public async Task<Result<KeywordInfo>> KeywordChange(string oldKeyword, string newKeyword,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The release is in finally, so the semaphore is given back after a failed or
            // cancelled exchange as well.
            await _semaphore.WaitAsync();
            try
            {
                var changeCommand = new ChangeKeywordCommand(oldKeyword, newKeyword);
                // If the write fails, the read is skipped; the read's own failure and an
                // undecodable reply carry separate error texts.
                return await Link.WriteAsync(changeCommand, cancellationToken)
                    .OnSuccess(() =>
                        ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token),
                                Timeout, "Timeout", cancellationToken)
                            .ToResult("Failed to change keyword"))
                    .OnSuccess(ParseKeywordInfo)
                    .ToResult("Failed to get response");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Queries the keyword status under the semaphore and returns it; the link is left as it
        /// was.
        /// </summary>
        public async Task<Result<KeywordInfo>> DeviceDisconnect(CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync();
            try
            {
                return await GetKeywordStatusInternal(cancellationToken);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> OpenConnection(string target, bool disableLog,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync();
            try
            {
                // With disableLog set, the disable command is written right after opening. A
                // failure of either the open or that write returns "Failed to disable log".
                if (disableLog)
                {
                    var result = await Link.OpenConnection(target, cancellationToken)
                        .OnSuccess(() => Link.WriteAsync(new DisableLogCommand(), cancellationToken));
                    if (result.IsFailure)
                        return Result.Fail<KeywordInfo>("Failed to disable log");
                }
                else if ((await Link.OpenConnection(target, cancellationToken)).IsFailure)
                    return Result.Fail<KeywordInfo>("Failed to open connection");
                var res = await GetKeywordStatusInternal(cancellationToken);
                // The log is switched back on after the query whatever the query returned. A
                // failed enable changes nothing in the result; only a successful one is logged
                // through OnLogEnabled.
                if (disableLog)
                    await Link.WriteAsync(new EnableLogCommand(), cancellationToken)
                        .OnSuccess(OnLogEnabled);
                return res;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private void OnLogEnabled()
        {
            Log.DebugFormat("Device log enabled on {0}", Link.Name);
        }
    }
}
