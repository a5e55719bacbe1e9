// Stand-in for Jalterex.Firmware's AT command builders (outside code): each builds the text
// command of one operation and runs it on a link.
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;

namespace Jalterex.Firmware.Functions.AT
{
    public static class AT
    {
        public static AtCommand Info() => new AtCommand("getinfo");

        public static AtCommand SimPin(string operationCode, string currentPin, string newPin) =>
            new AtCommand("simpin", operationCode, currentPin, newPin);

        /// <summary>No argument asks the status; one enters it; two set it; three change it.</summary>
        public static AtCommand Keyword(params string[] arguments) => new AtCommand("keyword", arguments);

        /// <summary>Sets the device's parameters back to their defaults.</summary>
        public static AtCommand SimDefault() => new AtCommand("defaultcfg");
    }

    public class AtCommand : TextCommand
    {
        public AtCommand(string name, params string[] arguments) : base(name, arguments)
        {
        }

        /// <summary>Sends the command and gives the reply; throws when none comes.</summary>
        public ResponseBase Execute(ILink link)
        {
            var written = link.WriteAsync(this, CancellationToken.None).GetAwaiter().GetResult();
            if (written.IsFailure)
                throw new InvalidOperationException(written.Error);

            var response = link.ReadAsync(CancellationToken.None).GetAwaiter().GetResult();
            return response.HasValue ? response.Value : throw new TimeoutException($"No response on {link.ConnectionName}");
        }

        public T Execute<T>(ILink link) where T : ResponseBase => (T)Activator.CreateInstance(typeof(T), Execute(link).Bytes);

        public Task<Result<T>> ExecuteAsync<T>(ILink link, CancellationToken cancellationToken) where T : ResponseBase =>
            Task.Run(() => Result.Try(() => Execute<T>(link), exception => exception.Message), cancellationToken);
    }
}
