using System;
using HTextBox;

namespace ExtensionMethods
{
    public static class HexTextBoxExtensions
    {
        /// <summary>
        /// The box's digits without delimiters: "00A050123456" for "00:A0:50:12:34:56".
        /// </summary>
        public static string GetTextWithoutDelimiters(this HexTextBox Box)
        {
            return HexTextBox.HexDigitsOf(Box.Text);
        }

        /// <summary>
        /// The address as bytes, most significant first: {0x00, 0xA0, 0x50, 0x12, 0x34, 0x56} for
        /// "00:A0:50:12:34:56". A shorter entry is read as a number, padded with zeros in front.
        /// </summary>
        public static byte[] ToByteArray(this HexTextBox Box)
        {
            string Digits = Box.GetTextWithoutDelimiters().PadLeft(HexTextBox.MaxDigits, '0');
            byte[] Bytes = new byte[Digits.Length / 2];
            for (int i = 0; i < Bytes.Length; i++)
                Bytes[i] = Convert.ToByte(Digits.Substring(2 * i, 2), 16);
            return Bytes;
        }
    }
}
