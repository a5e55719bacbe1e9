using System.Diagnostics;
using System.Threading.Tasks;
using DeviceStandIn;
using UI.Core.Communication;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Enums;
using Xunit;

namespace Tests
{
    public class ConnectionTests : DeviceTests
    {
        public ConnectionTests(DeviceFixture fixture) : base(fixture)
        {
        }

        private void AssertIsTheStandIn(DeviceInfo info)
        {
            Assert.Equal(State.FirmwareVersion, info.FirmwareVersion);
            Assert.Equal(State.ConfigurationVersion, info.ConfigurationVersion);
            Assert.Equal(State.HardwareVersion, info.HwVersion);
            Assert.Equal(State.Imei, info.Imei);
            Assert.Equal(State.ActiveSim + 1, info.ActiveSim);
            Assert.Equal(State.SimStatusText(0), info.Sim1Status);
            Assert.Equal(State.SimStatusText(1), info.Sim2Status);
            Assert.True(info.KeywordSupported);
            Assert.Equal(State.Authorized, info.Authorized);
        }

        [Fact]
        public async Task ConnectAndGetDeviceInfoGiveTheDeviceInfo()
        {
            AssertIsTheStandIn(await Connected());
            AssertIsTheStandIn((await Manager.GetDeviceInfo(None)).Value);

            await Manager.Disconnect(Port, None);
            // The link's remembered name is made to differ from Port, so GetDeviceInfoFromPort
            // cannot reuse it and has to open the given port itself.
            Manager.Link.Name = "40";
            var fromPort = await Manager.GetDeviceInfoFromPort(Port, None);
            Assert.True(fromPort.IsSuccess, fromPort.Error);
            AssertIsTheStandIn(fromPort.Value);
        }

        [Fact]
        public async Task BlueToothManagerConnectsToo()
        {
            // Closes the serial manager's link first, which frees port 41 for the Bluetooth
            // manager's link.
            await Manager.Disconnect(Port, None);
            var info = await BlueToothManager.Current.Connect(Port, None);
            await BlueToothManager.Current.Disconnect(Port, None);

            Assert.True(info.IsSuccess, info.Error);
            AssertIsTheStandIn(info.Value);
        }

        [Fact]
        public async Task ConnectWhereNoDeviceAnswersFailsWithinTheTimeout()
        {
            // Port 42 exists for this block, but nothing answers on it.
            using (PseudoTerminal.Open("42"))
            {
                var watch = Stopwatch.StartNew();
                var result = await Manager.Connect("42", None);

                Assert.Equal("No device found on 42", result.Error);
                // Allows the manager's Timeout plus 2000 ms of slack. With a 10000 ms timeout, for
                // example, the call must end within 12000 ms.
                Assert.InRange(watch.ElapsedMilliseconds, 0, Manager.Timeout + 2000);
                Assert.False(Manager.Link.IsOpen);
            }
        }

        [Fact]
        public async Task DisconnectClosesTheLinkAndDeviceDisconnectGivesTheKeywordStatus()
        {
            // An empty keyword must be reported as KeywordStatus.NotSet.
            State.Keyword = "";
            await Connected();

            var status = await Manager.DeviceDisconnect(None);
            Assert.Equal(KeywordStatus.NotSet, status.Value.KeywordStatus);
            Assert.True((await Manager.Disconnect(Port, None)).IsSuccess);
            Assert.False(Manager.Link.IsOpen);
        }
    }
}
