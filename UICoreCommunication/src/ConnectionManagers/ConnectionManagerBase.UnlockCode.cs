/*
 * Fetches a keyword unlock code from the device and sends a code back to unlock it, both as
 * write-then-read exchanges under the shared _semaphore. GetKeywordUnlockCode opens the link and
 * turns the device log off. It then requests the code, turns the log back on, and strips the tag
 * from the reply text.
 */
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex;
using Jalterex.Functional;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Interfaces;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : IConnectionManager
        where TConnectionManager : class, new()
        where TLink : ILink, new()
    {
        public async Task<Result<string>> GetKeywordUnlockCode(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync();

            try
            {
                var result = await Link
                    .OpenConnection(target, cancellationToken)
                    .OnSuccess(() => Link.WriteAsync(new DisableLogCommand(), cancellationToken));

                if (result.IsFailure)
                    return Result.Fail<string>("Failed to disable log");

                var command = new GetKeywordUnlockCommand();

                var response = await Link
                    .WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension
                        .ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token, null), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to get unlock code"));

                // The log is re-enabled before the reply is checked, so it runs whether or not the
                // code request succeeded.
                await Link.WriteAsync(new EnableLogCommand(), cancellationToken).OnSuccess(OnLogEnabled);

                if (response.IsFailure)
                {
                    return Result.Fail<string>(response.Error);
                }

                // The reply must begin with the tag; "<UNLCKCODE>:1234" yields "1234". Replace
                // removes every "<UNLCKCODE>:" in the text. A reply such as "<UNLCKCODE>1234",
                // which has the tag but no colon, passes the check and is returned unchanged.
                if (!response.Value.ResponseText.StartsWith("<UNLCKCODE>"))
                    return Result.Fail<string>("Invalid response");

                return Result.Ok<string>(response.Value.ResponseText.Replace("<UNLCKCODE>:", string.Empty));
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends the code as an UnlockCommand and decodes the reply into KeywordInfo through
        /// ParseKeywordInfo. The read is limited by Timeout and the caller's token.
        /// </summary>
        public async Task<Result<KeywordInfo>> Unlock(string code, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync();

            try
            {
                var command = new UnlockCommand(code);

                return await Link
                    .WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension
                        .ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token, null), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed enter keyword"))
                    .OnSuccess(response => ParseKeywordInfo(response))
                    .ToResult("Failed to get response");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private Maybe<KeywordInfo> ParseKeywordInfo(ResponseBase response)
        {
            return GetKeywordInfo(response);
        }
    }
}
