/*
 * Computes a 16-bit CRC with the reflected polynomial 0xA001, starting from zero. It uses a
 * 256-entry lookup table that the static constructor fills once, before first use.
 */
namespace UI.Core.Communication
{
    public static class Crc16
    {
        private const ushort polynomial = 0xA001;
        private static readonly ushort[] table = new ushort[0x100];

        public static ushort ComputeChecksum(byte[] bytes)
        {
            // An empty array leaves the CRC at its start value, so it returns 0.
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Each byte is xored into the low byte of the running CRC to pick a table entry.
                // The CRC is then shifted right by eight bits and xored with that entry.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }
            return crc;
        }

        static Crc16()
        {
            ushort value;
            ushort temp;
            for (ushort i = 0; i < table.Length; ++i)
            {
                value = 0;
                temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    // Each entry is built bit by bit, least significant bit first. When the low
                    // bits differ, the shifted value is xored with the polynomial.
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ polynomial);
                    }
                    else
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = value;
            }
        }
    }
}
