/*
 * Computes the common reflected CRC-32 over part of a byte array. A 256-entry lookup table is
 * built once, when the class is first used.
 */
using System;

namespace BravoNix
{
    /// <summary>
    /// CRC-32 (polynomial 0xEDB88320) that goes on from a previous result, starting from 0.
    /// </summary>
    public class CRC32Util
    {
        private static readonly UInt32[] Table = MakeTable();

        private static UInt32[] MakeTable()
        {
            UInt32[] table = new UInt32[256];
            for (UInt32 n = 0; n < 256; n++)
            {
                UInt32 c = n;
                for (int k = 0; k < 8; k++)
                    c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
                table[n] = c;
            }
            return table;
        }

        public UInt32 CalcCrc32(UInt32 crc, byte[] buf, int offset, int len)
        {
            // Inverting on the way in and out lets results chain: passing the CRC of part A as
            // crc, then processing part B, gives the CRC of A followed by B.
            crc = ~crc;
            for (int i = offset; i < offset + len; i++)
                crc = Table[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }
    }
}
