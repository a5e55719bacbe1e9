using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Resources;
using SerialPortWrapper.CommandResultParsers;
using SerialPortWrapper.Commands;
using SerialPortWrapper.Response;
using SerialPortWrapper.ResponseResultHandlers;
using SerialPortWrapper.Services.Response;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Loggers;

namespace UI.Core.Communication.ConnectionManagers
{
    public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : 
        IConnectionManager where TConnectionManager : class, new()
        where TLink : SerialPortWrapper.Interfaces.ILink, new()
    {
        public async Task<Result<KeywordInfo>> KeywordChange(string oldKeyword, string newKeyword,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync();
            try
            {
                var enterCommand = new ChangeKeywordCommand(oldKeyword, newKeyword);
                return await Link.WriteAsync(enterCommand, cancellationToken)
                    .OnSuccess(() =>
                        ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token),
                                Timeout, "Timeout", cancellationToken)
                            .ToResult("Failed to change keyword"))
                    .OnSuccess(ParseKeywordInfoResult)
                    .ToResult("Failed to get response");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> EnterKeyword(string keyword,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync();
            try
            {
                var enterCommand = new EnterKeywordCommand(keyword);
                return await Link.WriteAsync(enterCommand, cancellationToken)
                    .OnSuccess(() =>
                        ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token),
                                Timeout, "Timeout", cancellationToken)
                            .ToResult("Failed to get response"))
                    .OnSuccess(ParseKeywordInfoResult)
                    .ToResult("Failed to get response");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync();
            try
            {
                var enterCommand = new RemoveKeywordCommand();
                return await Link.WriteAsync(enterCommand, cancellationToken)
                    .OnSuccess(() =>
                        ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token),
                                Timeout, "Timeout", cancellationToken)
                            .ToResult("Failed to get keyword status"))
                    .OnSuccess(ParseKeywordInfoResult)
                    .ToResult("Failed to get response");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private async Task<Result<KeywordInfo>> GetKeywordStatusInternal(CancellationToken cancellationToken)
        {
            var statusCommand = new GetKeywordStatusCommand();
            return await Link.WriteAsync(statusCommand, cancellationToken)
                .OnSuccess(() =>
                    ResultTimeoutExtension.ExecuteWithTimeout<ResponseBase>(token => Link.ReadAsync(token),
                            Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to get keyword status"))
                .OnSuccess(ParseKeywordInfoResult)
                .ToResult("Failed to get response");
        }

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
                if (disableLog)
                {
                    var result = await Link.OpenConnection(target, cancellationToken)
                        .OnSuccess(() => Link.WriteAsync(new DisableLogCommand(), cancellationToken));
                    if (result.IsFailure)
                        return Result.Fail<KeywordInfo>("Failed to disable log");
                }
                var res = await GetKeywordStatusInternal(cancellationToken);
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
    }
}
