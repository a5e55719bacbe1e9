/*
 * Write-then-read exchanges for SIM PIN operations and for writing configuration parameters, each
 * holding the shared _semaphore throughout. WriteParameters sends the entries in the batches
 * SetParametersCommand.Create builds and checks each batch's echoed count. Only after every batch
 * succeeds does it send a store command, whose non-zero reply confirms the save.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Communication.Commands.KeywordCommands;
using SerialPortWrapper.Response;
using System.Collections.Generic;
using System.Linq;
using SerialPortWrapper.Interfaces;
using System;


namespace UI.Core.Communication.ConnectionManagers
{
	///<summary>Provides the base implementation of connection manager
	///features through specifying the channel link to be used.</summary>
	public abstract partial class ConnectionManagerBase<TConnectionManager, TLink> : IConnectionManager
		where TConnectionManager: class, new()
		where TLink: ILink, new()
	{
		///<summary>Sets the sim PIN operation through sending the specified
		///command and receiving response to it.</summary>
		public async Task<Result<SimOperationInfo>> SetSimOperation(String operationCode, String currentPin, String newPin, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync();

			try
			{
				// The reply is decoded by GetSimOperationInfoValues. An empty decode ends as
				// "Failed to get response".
				SimPinOperationCommand cmd = new SimPinOperationCommand(operationCode, currentPin, newPin);
				return await Link.WriteAsync(cmd, cancellationToken)
					.OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "Timeout", cancellationToken).ToResult("Failed set simpin"))
					.OnSuccess(responseFrame => GetSimOperationInfoValues(responseFrame))
					.ToResult("Failed to get response");
			}
			finally
			{
				_semaphore.Release();
			}
		}

		public async Task<Result> WriteParameters(List<ITrackItem> propertyEntries, CancellationToken cancellationToken)
		{
			await _semaphore.WaitAsync();

			try
			{
				// Create may split the entries into several commands. Each batch must be answered
				// with the count it carried: a batch of 5 answered with 4, for example, fails with
				// "SETPARAM_RESULT does not match".
				IEnumerable<SetParametersCommand> commands = SetParametersCommand.Create(propertyEntries.Select(item => new SetParameter(item)));
				foreach (SetParametersCommand command in commands)
				{
					Result<int> result = await Link.WriteAsync(command, cancellationToken)
						.OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "Failed to get response", cancellationToken).ToResult("Failed to get response"))
						.OnSuccess(response => GetSetParametersValue(response))
						.Ensure(paramCount => paramCount == command.ParameterCount, "SETPARAM_RESULT does not match");

					// The first failing batch returns at once, so later batches and the store
					// command are never sent.
					if (result.IsFailure)
						return result;
				}

				// A store reply that parses to 0 fails with "Save command failed"; any other
				// number counts as saved.
				return await Link.WriteAsync(new StoreConfigurationCommand(), cancellationToken)
					.OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "Timeout", cancellationToken).ToResult("Failed get responce"))
					.OnSuccess(response => GetStoreConfigurationValue(response))
					.Ensure(result => result != 0, "Save command failed");
			}
			finally
			{
				_semaphore.Release();
			}
		}
	} // class ConnectionManagerBase
} // namespace UI.Core.Communication.ConnectionManagers
