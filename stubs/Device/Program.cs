// Tracker stand-in (the device is not rebuilt): "dotnet run --project stubs/Device -- 7" serves
// COM7 in the current folder until Ctrl+C or SIGTERM, which remove the link.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Device <port number>, e.g. Device 7 serves COM7 in the current folder");
                return 2;
            }
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stop.Set();
            });
            using (var standIn = new TrackerStandIn(args[0]))
            {
                standIn.Log = line => Console.WriteLine(line);
                Console.WriteLine("serving " + standIn.LinkPath + " (IMEI " + standIn.State.Imei + "); Ctrl+C stops");
                stop.Wait();
            }
            Console.WriteLine("stopped, link removed");
            return 0;
        }
    }
}
