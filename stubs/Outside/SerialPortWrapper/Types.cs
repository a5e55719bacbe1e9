// Stand-in for SerialPortWrapper (outside code): the enums, the link symbol and the big-endian
// converter that the library names.
using System;
using System.Buffers.Binary;
using System.Text;

namespace SerialPortWrapper
{
    public enum ConnectionType
    {
        Serial,
        SerialPort = Serial,
        BlueTooth,
        Debug,
        Usb,
        Tcp,
        TcpJson,
        TcpNavi,
        TcpNaviRaw,
        TcpNaviJson,
        Udp,
        UdpJson,
        UdpNavi,
        UdpNaviRaw,
        UdpNaviJson
    }

    public enum WrapperAvailability
    {
        NotAvailable,
        Available
    }

    /// <summary>Reads numbers from the start of an array, most significant byte first.</summary>
    public static class EndianBitConverter
    {
        public static byte ToByte(byte[] bytes) => bytes[0];

        public static sbyte ToSByte(byte[] bytes) => (sbyte)bytes[0];

        public static short ToInt16(byte[] bytes) => BinaryPrimitives.ReadInt16BigEndian(bytes);

        public static ushort ToUInt16(byte[] bytes) => BinaryPrimitives.ReadUInt16BigEndian(bytes);

        public static int ToInt32(byte[] bytes) => BinaryPrimitives.ReadInt32BigEndian(bytes);

        public static uint ToUInt32(byte[] bytes) => BinaryPrimitives.ReadUInt32BigEndian(bytes);

        public static long ToInt64(byte[] bytes) => BinaryPrimitives.ReadInt64BigEndian(bytes);

        public static ulong ToUInt64(byte[] bytes) => BinaryPrimitives.ReadUInt64BigEndian(bytes);

        public static float ToSingle(byte[] bytes) => BinaryPrimitives.ReadSingleBigEndian(bytes);

        public static double ToDouble(byte[] bytes) => BinaryPrimitives.ReadDoubleBigEndian(bytes);

        public static string ToStringValue(byte[] bytes) => Encoding.ASCII.GetString(bytes);

        public static byte[] GetBytes(uint value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            return bytes;
        }
    }

    /// <summary>
    /// Advanced frames: protocol id (4), request id (4), command id (2), payload length (2),
    /// payload, and a CRC-16 (reflected 0xA001, zero start) over request id to payload.
    /// </summary>
    public static class PacketGenerator
    {
        public static byte[] GenerateAdvancedCommand(byte[] protocolId, byte[] requestId)
        {
            var frame = new byte[14];
            Array.Copy(protocolId, 0, frame, 0, 4);
            Array.Copy(requestId, 0, frame, 4, 4);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(12), Checksum(frame, 4, 8));
            return frame;
        }

        /// <summary>True when the frame's last two bytes are the CRC of its bytes 4 to before them.</summary>
        public static bool IsValid(byte[] frame) =>
            frame.Length >= 14 && BinaryPrimitives.ReadUInt16BigEndian(frame.AsSpan(frame.Length - 2)) == Checksum(frame, 4, frame.Length - 6);

        public static ushort Checksum(byte[] bytes, int offset, int count)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}

namespace Jalterex.PortableStuff.Constants
{
    public static class LetterSymbol
    {
        public const string COM = "COM";
    }
}
