/*
 * Checks the response parsers and the checksum one at a time on hand-built input, with no device
 * involved. Text replies are built with Ascii. Binary replies are built with Frame, which wraps a
 * command id and payload in the header and CRC that the binary parsers read, so a test can start
 * from a well-formed frame and then corrupt it. Each test pairs input that parses with input that
 * must be rejected, where rejection shows as IsValid false or a result with no value.
 */
using System;
using System.Linq;
using System.Text;
using SerialPortWrapper.Response;
using UI.Core.Communication;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using Xunit;

namespace Tests
{
    /// <summary>The library's parsers, each with good input and with input it rejects.</summary>
    public class ParserTests
    {
        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        /// <summary>A reply frame: protocol id, request id, command id, length, payload and CRC.</summary>
        private static byte[] Frame(CommandId commandId, params byte[] payload)
        {
            // Command id and payload length are written big-endian after four fixed bytes. The CRC
            // covers only this body, not the four-byte prefix added below, so the payload starts
            // at index 12 of the finished frame.
            var body = new byte[] { 0, 1, 0, 0, (byte)((ushort)commandId >> 8), (byte)commandId, (byte)(payload.Length >> 8), (byte)payload.Length }
                .Concat(payload).ToArray();
            var crc = Crc16.ComputeChecksum(body);
            // The CRC is appended high byte first, in the same order as the other multi-byte
            // fields.
            return new byte[] { 0, 0, 0, 1 }.Concat(body).Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }

        [Fact]
        public void Crc16IsTheReflectedArcCrc()
        {
            // 0xBB3D is the standard CRC-16/ARC check value for the ASCII digits 123456789, and an
            // empty input leaves the initial value 0.
            Assert.Equal(0xBB3D, Crc16.ComputeChecksum(Ascii("123456789")));
            Assert.Equal(0, Crc16.ComputeChecksum(new byte[0]));
        }

        [Fact]
        public void AdvancedResponseIsValidOnlyWithItsCrc()
        {
            var frame = Frame(CommandId.FormatSdAck, 1);
            var response = new AdvancedResponse(frame);
            Assert.True(response.IsValid);
            Assert.Equal(CommandId.FormatSdAck, response.CommandId);
            Assert.Equal(new byte[] { 1 }, response.Payload);

            // Index 12 is the single payload byte, so changing it from 1 to 2 without recomputing
            // the CRC must make the frame invalid.
            frame[12] = 2;
            Assert.False(new AdvancedResponse(frame).IsValid);
        }

        [Fact]
        public void InfoResponseGivesDeviceInfo()
        {
            // Lines are cfg_info:index:value separated by carriage returns. A value such as HW:9
            // keeps its own colon.
            var info = new InfoResponse(Ascii("cfg_info:0:01.02.03\rcfg_info:1:7.1\rcfg_info:2:HW:9\rcfg_info:3:352093081234567\r" +
                "cfg_info:4:1\rcfg_info:5:Ready\rcfg_info:6:No SIM\rcfg_info:7:3\rcfg_info:8:0\rcfg_info:9:1\rcfg_info:10:1\r"))
                .GetResponseValues().Value;

            Assert.Equal("01.02.03", info.FirmwareVersion);
            Assert.Equal("HW:9", info.HwVersion);
            Assert.Equal("352093081234567", info.Imei);
            // The stored active-SIM value 1 is reported as SIM 2.
            Assert.Equal(2, info.ActiveSim);
            Assert.Equal("No SIM", info.Sim2Status);
            Assert.Equal(3, info.ActiveSimRetryLeft);
            Assert.True(info.KeywordSupported && !info.Authorized && info.ActiveSimLockEnabled && info.ReadRecordsEnabled);
            // Firmware 01.02.03 is above the 1.0.20 threshold tested below, so status support is
            // reported.
            Assert.True(info.SupportStatuses);
        }

        [Fact]
        public void InfoResponseNeedsTwoLinesAndBothSimStatuses()
        {
            // A single line, or a status at index 5 without one at index 6, produces no value.
            Assert.False(new InfoResponse(Ascii("cfg_info:5:Ready\r")).GetResponseValues().HasValue);
            Assert.False(new InfoResponse(Ascii("cfg_info:0:01.00.20\rcfg_info:5:Ready\r")).GetResponseValues().HasValue);
        }

        [Fact]
        public void DeviceInfoComparesFirmwareVersionsByNumber()
        {
            var info = new DeviceInfo("none");
            // Versions compare part by part as numbers, so 01.00.19 counts as 1.0.19, just below
            // 1.0.20, while 1.1.0 passes.
            Assert.True(info.SupportStatusesAndKeyWord("1.0.20"));
            Assert.False(info.SupportStatusesAndKeyWord("01.00.19"));
            Assert.True(info.SupportStatusesAndKeyWord("1.1.0"));
            Assert.False(info.Valid);

            // With a -beta suffix, firmware whose numbers exceed 1.0.20 still yields no status
            // support.
            var detected = new DeviceInfo(new[] { new ResponseValue(0, "03.28.00-beta"), new ResponseValue(3, "352093081234567") });
            Assert.False(detected.SupportStatuses);
            Assert.Equal("352093081234567", detected.Imei);
            Assert.False(info.SupportStatusesAndKeyWord("3"));
        }

        [Fact]
        public void ConnectResponseReadsTaggedPairs()
        {
            // Lines between the two info tags are index:value pairs without the cfg_info prefix.
            // Tags with nothing between them give no value.
            var info = new ConnectResponse(Ascii("<info>\r0:03.27.07\r5:Ready\r6:Not present\r<info>")).GetResponseValues().Value;
            Assert.Equal("03.27.07", info.FirmwareVersion);
            Assert.Equal("Not present", info.Sim2Status);

            Assert.False(new ConnectResponse(Ascii("<info>\r<info>")).GetResponseValues().HasValue);
        }

        [Fact]
        public void ReadConfigurationResponseChecksTheCount()
        {
            // Each line splits at its first colon, so 1001:a:b keeps a:b as its value. A line with
            // an empty key, like :x, is left out, and the count after CFG_END must match the 2
            // entries kept.
            var values = new ReadConfigurationResponse(Ascii("<CFG>\r1000:5\r1001:a:b\r:x\r<CFG_END>:2\r")).GetResponseValues().Value;
            Assert.Equal(new[] { "1000=5", "1001=a:b" }, values.Select(v => $"{v.Key}={v.Value}"));

            // One entry against a stated count of 2 is rejected, and so is a lone end tag even
            // when it claims zero entries.
            Assert.False(new ReadConfigurationResponse(Ascii("<CFG>\r1000:5\r<CFG_END>:2\r")).GetResponseValues().HasValue);
            Assert.False(new ReadConfigurationResponse(Ascii("<CFG_END>:0\r")).GetResponseValues().HasValue);
        }

        [Fact]
        public void SimOperationResponseReadsOnlyItsTag()
        {
            // Two comma-separated numbers follow the lower-case tag, and here they decode as a SIM
            // operation with a wrong PIN.
            var info = new SimOperationResponse(Ascii("<simpin_op_result>:1,2\r")).GetResponseValues().Value;
            Assert.True(info.IsSim);
            Assert.Equal(UI.Core.Enums.PinState.WrongPin, info.PinState);

            // A different tag, or this tag in upper case with a single number, gives no value.
            Assert.False(new SimOperationResponse(Ascii("<KEYWORD>:1,0")).GetResponseValues().HasValue);
            Assert.False(new SimOperationResponse(Ascii("<SIMPIN_OP_RESULT>:1")).GetResponseValues().HasValue);
        }

        [Fact]
        public void StatusDataResponseDecodesTypedEntries()
        {
            // After a leading entry count, each entry is a big-endian two-byte key, a type byte
            // and a value. Type 5 takes four bytes (0,0,1,0 is 256), type 3 takes two (0,7 is 7),
            // type 16 takes a length byte and then that many characters, and type 8 takes a
            // big-endian four-byte float.
            var payload = new byte[] { 4, 0, 1, 5, 0, 0, 1, 0, 0, 2, 3, 0, 7, 0, 3, 16, 3, (byte)'a', (byte)'b', (byte)'c', 0, 4, 8, 0x40, 0x49, 0x0F, 0xDB };
            var values = new StatusDataResponse(Frame(CommandId.StatusData, payload)).GetValues();

            Assert.Equal(new object[] { (ushort)1, (ushort)2, (ushort)3, (ushort)4 }, values.Select(v => v.Key));
            Assert.Equal(256u, values[0].Value);
            Assert.Equal((ushort)7, values[1].Value);
            Assert.Equal("abc", values[2].Value);
            Assert.Equal(3.1415927f, (float)values[3].Value, 5);

            var longText = new string('x', 200);
            // A length byte of 200 is above 127, which checks that the string length is read as
            // unsigned.
            var payloadWithLongText = new byte[] { 1, 0, 5, 16, 200 }.Concat(Ascii(longText)).ToArray();
            Assert.Equal(longText, Assert.Single(new StatusDataResponse(Frame(CommandId.StatusData, payloadWithLongText)).GetValues()).Value);
        }

        [Fact]
        public void StatusDataResponseStopsAtAnUnknownType()
        {
            // The first entry has type 0 with a one-byte value 9. The second has type 42, so
            // parsing stops and keeps only the first entry even though the count says 2.
            var payload = new byte[] { 2, 0, 1, 0, 9, 0, 2, 42, 7 };
            var values = new StatusDataResponse(Frame(CommandId.StatusData, payload)).GetValues();

            Assert.Equal((byte)9, Assert.Single(values).Value);
        }
    }
}
