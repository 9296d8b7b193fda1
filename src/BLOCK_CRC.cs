/*
 * Holds a block's start address, size and CRC value; Reset points it at a new address and zeroes
 * the size and CRC.
 */
using System;

namespace BravoNix
{
    class BLOCK_CRC
    {
        public UInt32 StartAddr;
        public UInt32 Size;
        public UInt32 Crc;
        public void Reset(UInt32 startAddr)
        {
            StartAddr = startAddr;
            Size = 0;
            Crc = 0;
        }
        public CRC32Util Crc32Util = new CRC32Util();

        public BLOCK_CRC() { Reset(0); }
    }
}
