// Tracker stand-in (the device is not rebuilt): the advanced frames. Layout both ways: protocol
// id (uint32), request id (4 bytes), command id (uint16), payload length (uint16), payload, and
// the CRC-16 of request id to payload; all numbers big-endian.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UI.Core.Communication;
using UI.Core.Communication.Commands.AdvancedCommands;

namespace DeviceStandIn
{
    public sealed partial class TrackerStandIn
    {
        /// <summary>The reply frames to one request: the reply kind is 0x80 + the protocol id, or Nack.</summary>
        private IEnumerable<byte[]> AnswerFrame(DeviceState state, byte[] request)
        {
            uint protocol = BinaryPrimitives.ReadUInt32BigEndian(request);
            var id = (ProtocolId)protocol;
            bool valid = BinaryPrimitives.ReadUInt16BigEndian(request.AsSpan(request.Length - 2)) == Crc16.ComputeChecksum(request[4..^2]);
            Log?.Invoke("<- frame " + (valid ? id.ToString() : "with a bad CRC") + ", request id " + BitConverter.ToString(request, 4, 4));
            byte[] Reply(CommandId command, byte[] payload) => Frame(protocol, request[4..8], command, payload);
            if (!valid || !Enum.IsDefined(id))
            {
                return new[] { Reply(CommandId.Nack, Array.Empty<byte>()) };
            }
            var records = state.Records.Take(sbyte.MaxValue).ToList();
            byte[] payload = id switch
            {
                ProtocolId.GetStatus => Entries(state.StatusEntries()),
                ProtocolId.FormatSd => Done(state.SdUsedKb = 0),
                ProtocolId.RequestLls => state.LlsIds.ToArray(),
                ProtocolId.ResetSentData => Done(state.SentData = 0),
                ProtocolId.ResetReceivedData => Done(state.ReceivedData = 0),
                ProtocolId.ResetSentSms => Done(state.SentSms = 0),
                ProtocolId.ResetReceivedSms => Done(state.ReceivedSms = 0),
                ProtocolId.ReadParameters => Entries(state.Stored.Select(p => ((ushort)p.Key, (byte)16, (object)p.Value))),
                ProtocolId.TotalRecords => new[] { (byte)records.Count },
                ProtocolId.RemoveRecords => Removed(state.Records),
                ProtocolId.SimCard => Encoding.ASCII.GetBytes(state.ActiveSlot.Present ? state.ActiveSlot.Iccid + ";" + state.ActiveSlot.Operator : ";"),
                _ => Encoding.ASCII.GetBytes(string.Join(";", state.BluetoothDevices.Select(device => device.Mac + "," + device.Name)))
            };
            var replies = new List<byte[]> { Reply((CommandId)(0x80 + protocol), payload) };
            if (id == ProtocolId.TotalRecords)
            {
                replies.AddRange(records.Select(record => Reply(CommandId.Record, RecordPayload(record))));
            }
            return replies;
        }

        /// <summary>The ack payload after a reset (the argument is the assignment that resets).</summary>
        private static byte[] Done(uint reset) => new byte[] { 1 };

        private static byte[] Removed(List<TrackRecord> records)
        {
            byte count = (byte)Math.Min(records.Count, byte.MaxValue);
            records.Clear();
            return new[] { count };
        }

        private static byte[] Frame(uint protocol, byte[] requestId, CommandId command, byte[] payload)
        {
            var frame = new byte[14 + payload.Length];
            BinaryPrimitives.WriteUInt32BigEndian(frame, protocol);
            requestId.CopyTo(frame, 4);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(8), (ushort)command);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(10), (ushort)payload.Length);
            payload.CopyTo(frame, 12);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(12 + payload.Length), Crc16.ComputeChecksum(frame[4..^2]));
            return frame;
        }

        /// <summary>A count byte (at most 255), then per entry: id, type, a length byte for strings (at most 255 ASCII characters), value.</summary>
        private static byte[] Entries(IEnumerable<(ushort Id, byte Type, object Value)> entries)
        {
            var list = entries.ToList();
            var bytes = new List<byte> { (byte)Math.Min(list.Count, byte.MaxValue) };
            foreach (var (id, type, value) in list)
            {
                bytes.AddRange(new[] { (byte)(id >> 8), (byte)id, type });
                var data = new byte[8];
                int size = 8;
                switch (value)
                {
                    case byte v: data[0] = v; size = 1; break;
                    case sbyte v: data[0] = (byte)v; size = 1; break;
                    case short v: BinaryPrimitives.WriteInt16BigEndian(data, v); size = 2; break;
                    case ushort v: BinaryPrimitives.WriteUInt16BigEndian(data, v); size = 2; break;
                    case int v: BinaryPrimitives.WriteInt32BigEndian(data, v); size = 4; break;
                    case uint v: BinaryPrimitives.WriteUInt32BigEndian(data, v); size = 4; break;
                    case long v: BinaryPrimitives.WriteInt64BigEndian(data, v); break;
                    case ulong v: BinaryPrimitives.WriteUInt64BigEndian(data, v); break;
                    case float v: BinaryPrimitives.WriteSingleBigEndian(data, v); size = 4; break;
                    case double v: BinaryPrimitives.WriteDoubleBigEndian(data, v); break;
                    case string text:
                        data = Encoding.ASCII.GetBytes(text.Length > 255 ? text.Substring(0, 255) : text);
                        size = data.Length;
                        bytes.Add((byte)size);
                        break;
                }
                bytes.AddRange(data.Take(size));
            }
            return bytes.ToArray();
        }

        private static byte[] RecordPayload(TrackRecord record)
        {
            var time = record.Time.Kind == DateTimeKind.Local ? record.Time : DateTime.SpecifyKind(record.Time, DateTimeKind.Utc);
            var payload = new byte[18];
            BinaryPrimitives.WriteUInt64BigEndian(payload, (ulong)new DateTimeOffset(time).ToUnixTimeSeconds());
            BinaryPrimitives.WriteInt32BigEndian(payload.AsSpan(8), (int)Math.Round(record.Latitude * 1e7));
            BinaryPrimitives.WriteInt32BigEndian(payload.AsSpan(12), (int)Math.Round(record.Longitude * 1e7));
            BinaryPrimitives.WriteUInt16BigEndian(payload.AsSpan(16), record.Speed);
            return payload;
        }
    }
}
