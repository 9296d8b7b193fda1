/*
 * Generates random MFi-IDs and setup IDs using a cryptographic random source. IDs read from the
 * saved file at construction, plus every ID generated since, are kept in a set. New IDs are
 * redrawn until one is valid and not in that set. Each new MFi-ID is appended to the file as soon
 * as it is chosen. Stop closes the file, and the next ID reopens it for appending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace BravoNix
{
    /// <summary>
    /// Hands out MFi-IDs (eight-digit setup codes) and setup IDs. Every ID handed out is appended
    /// to the saved file, so none is handed out twice, across runs too.
    /// </summary>
    public class MFIDGenerator
    {
        private const string SetupIDChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private readonly string SavedFile;
        /// <summary>
        /// Also serves as the lock for generating IDs and for Stop, so the set and the file writer
        /// change under one lock.
        /// </summary>
        private readonly HashSet<int> UsedIDs = new HashSet<int>();
        private readonly RNGCryptoServiceProvider Rng = new RNGCryptoServiceProvider();
        private StreamWriter SavedWriter;

        public MFIDGenerator(string savedFile)
        {
            SavedFile = savedFile;
            if (!String.IsNullOrEmpty(SavedFile) && File.Exists(SavedFile))
            {
                foreach (string line in File.ReadAllLines(SavedFile))
                {
                    int id;
                    // Lines that are not whole numbers are skipped. Numbers of fewer than eight
                    // digits are accepted, such as "00001234" written by GenMFID.
                    if (int.TryParse(line.Trim(), out id))
                        UsedIDs.Add(id);
                }
            }
        }

        private int RandomNumber(int max)
        {
            byte[] b = new byte[4];
            Rng.GetBytes(b);
            return (int)(BitConverter.ToUInt32(b, 0) % (uint)max);
        }

        /// <summary>
        /// Eight digits, not all the same and not 12345678 or 87654321.
        /// </summary>
        public bool IsValidMFID(int id)
        {
            // Any value from 1 to 99999998 passes this range check. Smaller numbers count as eight
            // digits padded with zeros, so 1234 is 00001234.
            if (id <= 0 || id > 99999998 || id == 12345678 || id == 87654321)
                return false;
            // The multiples of 11111111 in range are the repeated-digit codes 11111111 to
            // 88888888. Zero and 99999999 were already excluded above.
            return id % 11111111 != 0;
        }

        public int GenMFID()
        {
            lock (UsedIDs)
            {
                int id;
                do
                {
                    // The draw covers 0 to 99999999, and invalid or already-used values are simply
                    // drawn again.
                    id = RandomNumber(100000000);
                } while (!IsValidMFID(id) || UsedIDs.Contains(id));
                UsedIDs.Add(id);
                if (!String.IsNullOrEmpty(SavedFile))
                {
                    if (SavedWriter == null)
                        SavedWriter = new StreamWriter(SavedFile, true) { AutoFlush = true };
                    SavedWriter.WriteLine(id.ToString("D8"));
                }
                return id;
            }
        }

        /// <summary>
        /// Four characters from 0-9 and A-Z.
        /// </summary>
        public byte[] GenSetupID()
        {
            byte[] id = new byte[4];
            // Setup IDs are not recorded or checked against earlier ones, unlike MFi-IDs.
            for (int i = 0; i < id.Length; i++)
                id[i] = (byte)SetupIDChars[RandomNumber(SetupIDChars.Length)];
            return id;
        }

        public void Stop()
        {
            lock (UsedIDs)
            {
                if (SavedWriter != null)
                    SavedWriter.Close();
                SavedWriter = null;
            }
        }

        public static string GetMFIIDText(int id)
        {
            string digits = id.ToString("D8");
            // For example, 1234 becomes "000-01-234": three digits, two digits, then three digits.
            return digits.Substring(0, 3) + "-" + digits.Substring(3, 2) + "-" + digits.Substring(5);
        }
    }
}
