/*
 * Command-line sample that connects through the SerialPortManager singleton on the given port,
 * prints the tracker's identity and SIM state, reads its configuration and prints each parameter
 * as "key = value", then disconnects. The exit code is 2 for a wrong argument count and 1 when
 * connecting or reading fails. It is 0 when the whole run completes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UI.Core.Communication.ConnectionManagers;

namespace Example
{
    /// <summary>Connects to the tracker on COM&lt;port&gt; and prints its info and its configuration.</summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example <port number, e.g. 7 for COM7>");
                return 2;
            }

            // The argument is passed to Connect as typed, for example "7" rather than "COM7".
            var manager = SerialPortManager.Current;
            var info = await manager.Connect(args[0], CancellationToken.None);
            if (info.IsFailure)
            {
                Console.Error.WriteLine(info.Error);
                return 1;
            }

            Console.WriteLine($"IMEI {info.Value.Imei}, firmware {info.Value.FirmwareVersion}, configuration {info.Value.ConfigurationVersion}, hardware {info.Value.HwVersion}");
            Console.WriteLine($"SIM {info.Value.ActiveSim} active; SIM 1: {info.Value.Sim1Status}; SIM 2: {info.Value.Sim2Status}");

            var configuration = await manager.ReadConfiguration(CancellationToken.None);
            if (configuration.IsFailure)
            {
                Console.Error.WriteLine(configuration.Error);
                return 1;
            }

            // Each entry is printed with its Key and Value in the order the read returned them.
            foreach (var parameter in configuration.Value)
                Console.WriteLine($"{parameter.Key} = {parameter.Value}");

            // Reached only when both the connection and the read succeeded. Disconnect's result is
            // not checked before returning 0.
            await manager.Disconnect(args[0], CancellationToken.None);
            return 0;
        }
    }
}
