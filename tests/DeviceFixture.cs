using System;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using UI.Core.Communication;
using UI.Core.Communication.ConnectionManagers;
using Xunit;

namespace Tests
{
    /// <summary>One tracker stand-in on COM41 in the test folder, shared by the device tests, which run one after another.</summary>
    public sealed class DeviceFixture : IDisposable
    {
        public const string Port = "41";

        public TrackerStandIn Device { get; } = new TrackerStandIn(Port);

        public void Dispose()
        {
            SerialPortManager.Current.Link.TryClose();
            BlueToothManager.Current.Link.TryClose();
            Device.Dispose();
        }
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }

    [Collection("Device")]
    public abstract class DeviceTests
    {
        protected const string Port = DeviceFixture.Port;
        protected static readonly CancellationToken None = CancellationToken.None;

        protected DeviceTests(DeviceFixture fixture)
        {
            State = fixture.Device.State;
        }

        protected DeviceState State { get; }

        protected static SerialPortManager Manager => SerialPortManager.Current;

        /// <summary>Connects the serial manager to the stand-in, as most jobs need an open link.</summary>
        protected static async Task<DeviceInfo> Connected()
        {
            var info = await Manager.Connect(Port, None);
            Assert.True(info.IsSuccess, info.Error);
            return info.Value;
        }
    }
}
