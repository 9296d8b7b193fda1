using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace BravoNix
{
    /// <summary>
    /// Hands out BD addresses: the next one, counting up when AutoIncrementBDA is set, or a random
    /// one whose bits under RandomBDAMask are random and the rest those of the next address.
    /// Addresses that were not programmed go back to a pool and are handed out first. An address
    /// is six bytes, most significant first, as it is shown: 00:A0:50:12:34:56.
    /// </summary>
    public class BDAGenerator
    {
        public static BDAGenerator BDAGen = new BDAGenerator();

        public bool AutoGenRandomBDA;
        public bool AutoIncrementBDA;
        public ulong RandomBDAMask;
        public ulong NextBDANum;

        private readonly SortedSet<ulong> Pool = new SortedSet<ulong>();
        private readonly RNGCryptoServiceProvider Rng = new RNGCryptoServiceProvider();

        public BDAGenerator()
        {
            AutoGenRandomBDA = Properties.Settings.Default.BDARandom;
            AutoIncrementBDA = Properties.Settings.Default.BDAIncrement;
            RandomBDAMask = ConvertBDA2Num(ParseText(Properties.Settings.Default.BDARandomMask));
            NextBDANum = ConvertBDA2Num(ParseText(Properties.Settings.Default.BDA));
        }

        public byte[] GenBDA()
        {
            lock (Pool)
            {
                ulong BDA;
                if (AutoGenRandomBDA)
                {
                    byte[] Random = new byte[8];
                    Rng.GetBytes(Random);
                    BDA = (NextBDANum & ~RandomBDAMask) | (BitConverter.ToUInt64(Random, 0) & RandomBDAMask);
                }
                else if (AutoIncrementBDA && Pool.Count > 0)
                {
                    BDA = Pool.Min;
                    Pool.Remove(BDA);
                }
                else
                {
                    BDA = NextBDANum;
                    if (AutoIncrementBDA)
                        NextBDANum = (NextBDANum + 1) & 0xFFFFFFFFFFFF;
                }
                return ConvertNum2BDA(BDA);
            }
        }

        public void SetNextBDA(byte[] BDA)
        {
            lock (Pool)
            {
                NextBDANum = ConvertBDA2Num(BDA);
            }
        }

        public void ReturnBDA2Pool(byte[] BDA)
        {
            lock (Pool)
            {
                Pool.Add(ConvertBDA2Num(BDA));
            }
        }

        /// <summary>
        /// Keeps the next address for the next session, unless addresses are typed in by hand.
        /// </summary>
        public void Stop()
        {
            lock (Pool)
            {
                if (Pool.Count > 0)
                    NextBDANum = Math.Min(NextBDANum, Pool.Min);
                if (!Properties.Settings.Default.BDAManual)
                {
                    Properties.Settings.Default.BDA = GetTextFromBDANum(NextBDANum).Replace(":", "");
                    Properties.Settings.Default.Save();
                }
            }
        }

        private static byte[] ParseText(string Text)
        {
            try
            {
                return ConvertNum2BDA(Convert.ToUInt64(Text.Replace(":", ""), 16));
            }
            catch (Exception)
            {
                return new byte[6];
            }
        }

        public static ulong ConvertBDA2Num(byte[] BDA)
        {
            ulong Num = 0;
            if (BDA == null)
                return 0;
            foreach (byte b in BDA)
                Num = (Num << 8) | b;
            return Num & 0xFFFFFFFFFFFF;
        }

        public static byte[] ConvertNum2BDA(ulong Num)
        {
            byte[] BDA = new byte[6];
            for (int i = 5; i >= 0; i--, Num >>= 8)
                BDA[i] = (byte)(Num & 0xFF);
            return BDA;
        }

        public static string GetTextFromByteArray(byte[] BDA)
        {
            return (BDA == null) ? "" : BitConverter.ToString(BDA).Replace('-', ':');
        }

        public static string GetTextFromBDANum(ulong Num)
        {
            return GetTextFromByteArray(ConvertNum2BDA(Num));
        }

        /// <summary>
        /// Six bytes, neither all 00 nor all FF.
        /// </summary>
        public static bool IsValidBDA(byte[] BDA)
        {
            return BDA != null && BDA.Length == 6 && IsValidBDA(ConvertBDA2Num(BDA));
        }

        public static bool IsValidBDA(ulong Num)
        {
            return Num != 0 && Num < 0xFFFFFFFFFFFF;
        }
    }
}
