/*
 * Text commands for the device, each a keyword with arguments handed to TextCommand. They cover
 * log output, SIM PIN operations, reading the configuration, changing and unlocking the keyword,
 * resetting to defaults, storing, and setparam batches. SetParameter writes one tracked item as
 * "id:value" in invariant text. SetParametersCommand.Create splits any number of these into
 * commands of at most MaxParameters, joined with ";".
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SerialPortWrapper;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Communication.Commands
{
    /// <summary>Stops the device's log output, which would mix with the replies.</summary>
    public class DisableLogCommand : TextCommand
    {
        public DisableLogCommand() : base("log", "0")
        {
        }
    }

    public class EnableLogCommand : TextCommand
    {
        public EnableLogCommand() : base("log", "1")
        {
        }
    }

    public class SimPinOperationCommand : TextCommand
    {
        /// <summary>
        /// The arguments go to the device in this order: operation code, current PIN, new PIN.
        /// </summary>
        public SimPinOperationCommand(string operationCode, string currentPin, string newPin)
            : base("simpin", operationCode, currentPin, newPin)
        {
        }
    }

    public class ReadConfigurationCommand : TextCommand
    {
        public ReadConfigurationCommand() : base("readcfg")
        {
        }
    }
}

namespace UI.Core.Communication.Commands.KeywordCommands
{
    /// <summary>The keyword command with the old keyword and the new one twice.</summary>
    public class ChangeKeywordCommand : TextCommand
    {
        public ChangeKeywordCommand(string oldKeyword, string newKeyword) : base("keyword", oldKeyword, newKeyword, newKeyword)
        {
        }
    }

    public class GetKeywordUnlockCommand : TextCommand
    {
        public GetKeywordUnlockCommand() : base("unlockcode")
        {
        }
    }

    /// <summary>Enters the unlock code in place of the keyword.</summary>
    public class UnlockCommand : TextCommand
    {
        /// <summary>
        /// Sends the same keyword command as ChangeKeywordCommand, but with a single argument.
        /// </summary>
        public UnlockCommand(string code) : base("keyword", code)
        {
        }
    }
}

namespace UI.Core.Communication.Commands.StoreConfiguration
{
    public class ResetToDefaultCommand : TextCommand
    {
        public ResetToDefaultCommand() : base("defaultcfg")
        {
        }
    }

    /// <summary>Stores the values that SetParametersCommand has staged.</summary>
    public class StoreConfigurationCommand : TextCommand
    {
        public StoreConfigurationCommand() : base("savecfg")
        {
        }
    }

    /// <summary>One parameter as "id:value", the value in invariant text.</summary>
    public class SetParameter
    {
        public SetParameter(ITrackItem item)
        {
            // Invariant culture writes a double with a dot under any system culture. For example,
            // id 102 with value 12.5 gives "102:12.5".
            Text = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", item.Id, item.Value);
        }

        public string Text { get; }
    }

    /// <summary>"setparam id:value;id:value..." for at most MaxParameters parameters.</summary>
    public class SetParametersCommand : TextCommand
    {
        public const int MaxParameters = 20;

        /// <summary>
        /// Private, so commands come only from Create. ParameterCount records the batch size so the
        /// caller can compare it with the count the device reports.
        /// </summary>
        private SetParametersCommand(IReadOnlyCollection<SetParameter> parameters)
            : base("setparam", string.Join(";", parameters.Select(parameter => parameter.Text)))
        {
            ParameterCount = parameters.Count;
        }

        public int ParameterCount { get; }

        /// <summary>
        /// For example, 45 parameters give three commands of 20, 20 and 5, and an empty input gives
        /// none. The commands are built as the sequence is enumerated.
        /// </summary>
        public static IEnumerable<SetParametersCommand> Create(IEnumerable<SetParameter> parameters) =>
            parameters.Chunk(MaxParameters).Select(chunk => new SetParametersCommand(chunk));
    }
}
