/*
 * Runs text-command exchanges on an ILink. Each exchange writes one command, reads one reply and
 * parses it into ResponseValues with the matching response type. UploadConfiguration does a single
 * readcfg exchange. StoreConfiguration sends the items as setparam batches, then savecfg. The
 * first failing step ends the operation and its Result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.Responses;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Communication
{
    /// <summary>Reads and stores the device's parameters with text commands on an open link.</summary>
    public static class ConfigurationOperations
    {
        public static Task<Result<List<ResponseValue>>> UploadConfiguration(ILink link, CancellationToken cancellationToken) =>
            Exchange(link, new ReadConfigurationCommand(), bytes => new ReadConfigurationResponse(bytes), cancellationToken);

        /// <summary>Stages the items in batches, each count checked, then has the device store them.</summary>
        public static async Task<Result> StoreConfiguration(ILink link, List<ITrackItem> propertyEntries, CancellationToken cancellationToken)
        {
            // Batches go out one at a time and in order. A failed batch returns at once, so later
            // batches and savecfg are not sent.
            foreach (var command in SetParametersCommand.Create(propertyEntries.Select(item => new SetParameter(item))))
            {
                // The reply's first value must equal the number sent in this batch, for example 20
                // for a full batch and 5 for a last batch of five.
                var staged = await Exchange(link, command, bytes => new SetParametersResponse(bytes), cancellationToken)
                    .Ensure(values => (int)values[0].Value == command.ParameterCount, "SETPARAM_RESULT does not match");
                if (staged.IsFailure)
                    return staged;
            }

            // Saving counts as successful only when the first reply value is non-zero.
            return await Exchange(link, new StoreConfigurationCommand(), bytes => new StoreConfigurationResponse(bytes), cancellationToken)
                .Ensure(values => (int)values[0].Value != 0, "Save command failed");
        }

        /// <summary>
        /// Failure messages name the command type, for example "No response to
        /// ReadConfigurationCommand" when the read returns nothing.
        /// </summary>
        private static Task<Result<T>> Exchange<T>(ILink link, ICommand command, Func<byte[], ResponseValueBase<T>> parse,
            CancellationToken cancellationToken) =>
            link.WriteAsync(command, cancellationToken)
                .OnSuccess(() => link.ReadAsync(cancellationToken).ToResult($"No response to {command.GetType().Name}"))
                .OnSuccess(response => parse(response.Bytes).GetResponseValues())
                .ToResult($"Invalid response to {command.GetType().Name}");
    }
}
