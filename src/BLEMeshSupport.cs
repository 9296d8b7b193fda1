using System;
using System.Security.Cryptography;

namespace BravoNix
{
    /// <summary>
    /// Device UUID and OOB values of the static section, and their text forms.
    /// </summary>
    public static class BLEMeshSupport
    {
        private static RNGCryptoServiceProvider Rng = new RNGCryptoServiceProvider();

        public static string DumpBytes(byte[] bytes)
        {
            return (bytes == null) ? "" : WICEDHCDFile.FormatString(bytes);
        }

        /// <summary>
        /// 16 bytes as 8-4-4-4-12 hex digits.
        /// </summary>
        public static string FormatUUIDOOBStr(byte[] bytes)
        {
            string hex = BitConverter.ToString(bytes).Replace("-", "");
            return hex.Substring(0, 8) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4) + "-" + hex.Substring(16, 4) + "-" + hex.Substring(20);
        }

        public static byte[] GenOOBBytes()
        {
            byte[] oob = new byte[16];
            Rng.GetBytes(oob);
            return oob;
        }

        /// <summary>
        /// A random (version 4) UUID.
        /// </summary>
        public static byte[] GenUUID4Bytes()
        {
            byte[] uuid = GenOOBBytes();
            uuid[6] = (byte)((uuid[6] & 0x0F) | 0x40);
            uuid[8] = (byte)((uuid[8] & 0x3F) | 0x80);
            return uuid;
        }
    }
}
