/*
 * Checks the firmware file readers. It covers WICEDHexFile row parsing and validation, patching of
 * the BD address and UUID/OOB into the static section, WICEDHCDFile record parsing and rejection,
 * and MFIDGenerator output and persistence. The hex tests read data/app20706.hex from beside the
 * test assembly. Altered variants go to random temp files, so the shared data file is never
 * changed.
 */
using System;
using System.IO;
using System.Linq;
using BravoNix;
using Xunit;

namespace BravoNix.Tests
{
    public class FirmwareFileTests
    {
        public static string DataFile(string name)
        {
            // Public because MainFormTests and ProgrammerTests reach the same hex file through it.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        private static string TempCopy(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hex");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void HexFileLoadsRowsAddressesAndStaticSection()
        {
            WICEDHexFile hex = WICEDHexFile.Load(DataFile("app20706.hex"), null, false, true);
            Assert.NotNull(hex);
            Assert.Equal(5, hex.GetRowCount());
            Assert.Equal(WICED_HEX_ROW.WHEX_ROW_TYPE_EXT_LINEAR_ADDR, hex.GetRow(0).RowType);
            Assert.Equal(0x0110, hex.GetRow(3).Address);
            Assert.Equal(0x00500000u, hex.LaunchAddress);
            Assert.True(hex.IsSS20706Format);
            // ReadBDAddr gives the bytes in the reverse of their stored order. ProgrammerTests
            // finds 11 22 33 44 55 66 in memory after this file is programmed, and here they read
            // back as 66 55 44 33 22 11.
            Assert.Equal(new byte[] { 0x66, 0x55, 0x44, 0x33, 0x22, 0x11 }, hex.ReadBDAddr());
        }

        [Fact]
        public void HexRowsWithBadChecksumOrBadTextAreDropped()
        {
            string[] lines = File.ReadAllLines(DataFile("app20706.hex"));
            // Putting 00 in place of the last two hex digits breaks row 2's checksum. The 'G' put
            // into row 3 is not a hex digit. Both rows are dropped, which leaves 3 of the 5 rows.
            lines[2] = lines[2].Substring(0, lines[2].Length - 2) + "00";
            lines[3] = lines[3].Replace('3', 'G');
            WICEDHexFile hex = WICEDHexFile.Load(TempCopy(string.Join("\n", lines)));
            Assert.Equal(3, hex.GetRowCount());
            // The row declares 0x0E = 14 data bytes but carries only three, so it is invalid.
            Assert.False(new WICED_HEX_ROW(null, 0, ":0E000000400600").IsValid);
        }

        [Fact]
        public void BDAddressAndNewUUIDOOBArePatchedIntoStaticSection()
        {
            // Clone lets the patches below work on a copy of the loaded file.
            WICEDHexFile hex = WICEDHexFile.Load(DataFile("app20706.hex"), null, false, true).Clone();
            byte[] bda = { 0x00, 0xA0, 0x50, 0x12, 0x34, 0x56 };
            Assert.True(hex.UpdateBDAddr(bda));
            Assert.Equal(bda, hex.ReadBDAddr());

            string uuid, oob;
            Assert.True(hex.AddNewUUIDOOB(out uuid, out oob));
            Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{4}-4[0-9A-F]{3}-[89AB][0-9A-F]{3}-[0-9A-F]{12}$", uuid);
            // The UUID and OOB follow the terminator in the static section, which still starts
            // the image, and the code rows are unchanged.
            string ss = string.Concat(Enumerable.Range(1, hex.GetRowCount() - 4).Select(i => BitConverter.ToString(hex.GetRow(i).Payload).Replace("-", "")));
            // The address is stored reversed: 00 A0 50 12 34 56 appears as 563412 50A000 right
            // after 400600. The UUID and OOB go in as bytes, without their dashes.
            Assert.Equal("40060056341250A000410200AABBFE0000E01000" + uuid.Replace("-", "") + "E11000" + oob.Replace("-", ""), ss);
            // The checksum follows the Intel HEX rule. The sum is 0x10 + 0x01 + (0x20 through 0x2F
            // = 0x278) = 0x289; its low byte is 0x89, and 0x100 - 0x89 = 0x77.
            Assert.Equal(":10010000202122232425262728292A2B2C2D2E2F77", hex.GetRow(hex.GetRowCount() - 3).ToString());
            Assert.Equal(bda, hex.ReadBDAddr());
            Assert.Equal(0x00500000u, hex.LaunchAddress);
        }

        [Fact]
        public void BDAddressIsRefusedWithoutStaticSectionEntry()
        {
            // Every row has a correct checksum, for example 05+00+00+00+41+02+00+11+22 = 0x7B and
            // 0x100 - 0x7B = 0x85. So the refusal comes from the missing static section entry, not
            // from dropped rows.
            string path = TempCopy(":020000040050AA\n:05000000410200112285\n:00000001FF\n");
            WICEDHexFile hex = WICEDHexFile.Load(path, null, false, true);
            Assert.False(hex.UpdateBDAddr(new byte[] { 1, 2, 3, 4, 5, 6 }));
            Assert.Null(hex.ReadBDAddr());
        }

        [Fact]
        public void HCDFileLoadsRecordsAndRefusesBadRecord()
        {
            byte[] good = { 0x4C, 0xFC, 0x08, 0x00, 0x00, 0x50, 0x00, 1, 2, 3, 4, 0x4E, 0xFC, 0x04, 0x00, 0x00, 0x50, 0x00 };
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, good);
            Assert.True(WICEDHCDFile.Probe(path));
            WICEDHCDFile hcd = WICEDHCDFile.Load(path);
            Assert.Equal(2, hcd.GetRowCount());
            // GetRow returns the record with a 0x01 byte in front. A totalPayloadSize of 12 equals
            // the two length bytes, 8 and 4, added together.
            Assert.Equal(new byte[] { 0x01, 0x4C, 0xFC, 0x08, 0x00, 0x00, 0x50, 0x00, 1, 2, 3, 4 }, hcd.GetRow(0));
            Assert.Equal(12, hcd.totalPayloadSize);

            string bad = Path.GetTempFileName();
            // Cutting the last two bytes leaves the second record declaring 4 data bytes but
            // holding 2. Load then returns null rather than a partial file.
            File.WriteAllBytes(bad, good.Take(good.Length - 2).ToArray());
            Assert.Null(WICEDHCDFile.Load(bad));
            // With 0xFD in place of 0xFC, both Probe and Load reject the file.
            File.WriteAllBytes(bad, new byte[] { 0x4C, 0xFD, 0x04, 0, 0, 0, 0 });
            Assert.False(WICEDHCDFile.Probe(bad));
            Assert.Null(WICEDHCDFile.Load(bad));
        }

        [Fact]
        public void MFIDHexFileCarriesNewIDAndSetupIDAndIsPersisted()
        {
            string saved = Path.GetTempFileName();
            MFIDGenerator gen = new MFIDGenerator(saved);
            int id;
            string setupID;
            // The address 0x005FF000 is split in two. Row 0 carries the upper half 0x005F as an
            // extended linear address payload, and row 1 is placed at the lower half 0xF000. Row 1
            // holds the four ID bytes in BitConverter order, then the setup ID as ASCII.
            WICEDHexFile hex = WICEDHexFile.GenMFIDHexFile(gen, 0x005FF000, 0, out id, true, null, out setupID);
            gen.Stop();
            Assert.True(gen.IsValidMFID(id));
            Assert.Matches("^[0-9A-Z]{4}$", setupID);
            // The generator writes each ID it hands out to the saved file as eight digits.
            Assert.Equal(id.ToString("D8"), File.ReadAllText(saved).Trim());
            Assert.Equal(3, hex.GetRowCount());
            Assert.Equal(new byte[] { 0x00, 0x5F }, hex.GetRow(0).Payload);
            Assert.Equal(0xF000, hex.GetRow(1).Address);
            Assert.Equal(BitConverter.GetBytes(id).Concat(setupID.Select(c => (byte)c)).ToArray(), hex.GetRow(1).Payload);

            // IDs handed out before are never handed out again: with a million of them saved, each
            // new ID would be one of them once in a hundred if they were not loaded.
            File.AppendAllLines(saved, Enumerable.Range(10000000, 1000000).Select(i => i.ToString("D8")));
            MFIDGenerator next = new MFIDGenerator(saved);
            // If the saved IDs were ignored, 2000 draws would all miss the saved block with a
            // chance of 0.99^2000, about 2e-9. So this check does not pass by luck.
            Assert.DoesNotContain(Enumerable.Range(0, 2000).Select(i => next.GenMFID()).ToList(), i => i >= 10000000 && i < 11000000);
            next.Stop();
            // 1234567 is padded to eight digits, 01234567, and grouped 3-2-3.
            Assert.Equal("012-34-567", MFIDGenerator.GetMFIIDText(1234567));
        }
    }
}
