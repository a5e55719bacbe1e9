using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DeviceStandIn;
using SerialPortWrapper;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Enums;
using Xunit;

namespace Tests
{
    /// <summary>The SIM, records, status and advanced-command jobs.</summary>
    public class DeviceDataTests : DeviceTests
    {
        public DeviceDataTests(DeviceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task SimOperationsReportThePinState()
        {
            State.Pin = "1234";
            State.PinRetries = 3;
            await Connected();

            var verified = await Manager.SimPinOperation(Port, "1", "1234", "", None);
            Assert.True(verified.Value.IsSim);
            Assert.Equal(PinState.Ready, verified.Value.PinState);

            // A wrong PIN costs one retry, taking PinRetries from 3 to 2.
            var wrong = await Manager.SetSimOperation("1", "0000", "", None);
            Assert.Equal(PinState.WrongPin, wrong.Value.PinState);
            Assert.Equal(2, State.PinRetries);
            // The old PIN is wrong here, so the new PIN 4321 must not replace 1234.
            Assert.Equal(PinState.WrongPin, (await Manager.SimPinOperation(Port, "2", "1111", "4321", None)).Value.PinState);
            Assert.Equal("1234", State.Pin);
        }

        [Fact]
        public async Task ReadRecordsWritesThemToTheFile()
        {
            // One semicolon-separated line per record: time, latitude, longitude and speed.
            var expected = State.Records.Select(r => $"{r.Time:yyyy-MM-ddTHH:mm:ssZ};{r.Latitude};{r.Longitude};{r.Speed}").ToList();
            var file = new FileInfo(Path.GetTempFileName());
            await Connected();

            Assert.True((await Manager.ReadRecords(Port, file, None)).IsSuccess);
            Assert.Equal(expected, File.ReadAllLines(file.FullName));
            // A plain read leaves the records on the device.
            Assert.Equal(expected.Count, State.Records.Count);

            // RemoveRecordsAfterRead is state of the shared manager, so it is turned off again
            // before the asserts run.
            Manager.RemoveRecordsAfterRead = true;
            var removed = await Manager.ReadRecords(Port, file, None);
            Manager.RemoveRecordsAfterRead = false;
            Assert.True(removed.IsSuccess, removed.Error);
            // The second read writes the same lines again rather than appending them.
            Assert.Equal(expected, File.ReadAllLines(file.FullName));
            Assert.Empty(State.Records);
        }

        [Fact]
        public async Task GetInternalDeviceStatusGivesTypedValues()
        {
            await Connected();
            var values = (await Manager.GetInternalDeviceStatus(None)).Value.ToDictionary(v => (ushort)v.Key, v => v.Value);

            Assert.Equal(State.SentData, values[1]);
            Assert.Equal(State.SentSms, values[3]);
            Assert.Equal(State.ActiveSlot.Operator, values[6]);
            Assert.Equal(State.BatteryVoltage, values[7]);
            Assert.Equal(State.Temperature, values[10]);
            Assert.Equal(State.ExternalVoltage, values[15]);
        }

        [Fact]
        public async Task ResetsAndFormatAreAcknowledgedAndDone()
        {
            await Connected();

            Assert.True((await Manager.FormatMicroSd(None)).IsSuccess);
            Assert.True((await Manager.ResetSentData(None)).IsSuccess);
            Assert.True((await Manager.ResetReceivedData(None)).IsSuccess);
            Assert.True((await Manager.ResetSentSms(None)).IsSuccess);
            Assert.True((await Manager.ResetReceivedSms(None)).IsSuccess);
            Assert.Equal(State.LlsIds, (await Manager.GetActualLlsIds(None)).Value);

            // Assert.Equal on boxed values compares type as well as value. After the resets, the
            // first five values must therefore be zeros of exactly these types, and an int 0 would
            // not match.
            Assert.Equal(new object[] { 0u, 0u, (ushort)0, (ushort)0, 0u },
                (await Manager.GetInternalDeviceStatus(None)).Value.Take(5).Select(v => v.Value));
            Assert.Equal(0u, State.SdUsedKb);

            using (PseudoTerminal.Open("42"))
            {
                // Points the link at the silent port. The 300 ms timeout keeps the test short, and
                // the 10000 ms timeout is restored before the asserts.
                Manager.Link.Name = "42";
                Manager.Link.Timeout = 300;
                var unanswered = await Manager.FormatMicroSd(None);
                Manager.Link.Timeout = 10000;

                Assert.False(unanswered.IsSuccess);
                // The unanswered job leaves the link closed.
                Assert.False(Manager.Link.IsOpen);
            }
        }

        [Fact]
        public async Task AdvancedReadsGiveTheDevicePayloads()
        {
            await Connected();
            // The protocol id as four big-endian bytes; a value of 1, for example, gives 00 00 00
            // 01.
            var lls = EndianBitConverter.GetBytes((uint)ProtocolId.RequestLls);

            // One overload takes a function for the request id and the other does not; both must
            // give the LLS ids.
            Assert.Equal(State.LlsIds, (await Manager.AdvancedReadAndGetValue(lls, () => new byte[] { 0, 200, 0, 0 }, None)).Value);
            Assert.Equal(State.LlsIds, (await Manager.AdvancedReadAndGetValue(lls, None)).Value);
            Assert.True((await Manager.AdvancedRead(EndianBitConverter.GetBytes((uint)ProtocolId.FormatSd), None)).IsSuccess);

            // The SIM payload is ASCII "iccid;operator".
            var sim = Encoding.ASCII.GetString((await Manager.ReadSimCardInformation(None)).Value.ToArray());
            Assert.Equal($"{State.ActiveSlot.Iccid};{State.ActiveSlot.Operator}", sim);
            var found = Encoding.ASCII.GetString((await Manager.ReadBluetoothDeviceSearch(None)).Value.ToArray());
            Assert.Equal(string.Join(";", State.BluetoothDevices.Select(d => $"{d.Mac},{d.Name}")), found);
        }

        [Fact]
        public async Task UpdateFirmwareSendsTheWholeImageAndReportsProgress()
        {
            // A 1300-byte image in which byte i is i * 7, truncated to a byte.
            var image = Enumerable.Range(0, 1300).Select(i => (byte)(i * 7)).ToArray();
            var file = new FileInfo(Path.GetTempFileName());
            File.WriteAllBytes(file.FullName, image);
            var progress = new System.Collections.Generic.List<int>();
            await Connected();

            Manager.OnTransmissionStateChanged += (sender, t) => progress.Add(t.Transmitted);
            // The handler is already attached here, yet progress ends with exactly three entries,
            // so the attempt with the wrong IMEI reports no progress.
            Assert.False((await Manager.UpdateFirmwareAsync("000000000000000", "03.28.00", file, None)).IsSuccess);
            var result = await Manager.UpdateFirmwareAsync(State.Imei, "03.28.00", file, None);

            Assert.True(result.IsSuccess, result.Error);
            Assert.Equal(image, State.FirmwareImage);
            // Progress is the running byte count in 512-byte steps: 512, then 1024, then the last
            // 276 bytes bring it to 1300.
            Assert.Equal(new[] { 512, 1024, 1300 }, progress);
            Assert.Equal("03.28.00", (await Connected()).FirmwareVersion);
        }
    }
}
