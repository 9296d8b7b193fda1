using System;
using System.Text;
using System.Windows.Forms;

namespace HTextBox
{
    /// <summary>
    /// A text box for a BD address: it takes hex digits only (at most 12) and shows them in
    /// upper case, grouped in pairs with ':', as in 00:A0:50:12:34:56. Text set without
    /// delimiters ("00A050123456") is grouped the same way.
    /// </summary>
    public class HexTextBox : TextBox
    {
        public const int MaxDigits = 12;
        public const char Delimiter = ':';

        public HexTextBox()
        {
            CharacterCasing = CharacterCasing.Upper;
        }

        /// <summary>
        /// The hex digits of the text, without delimiters, at most MaxDigits of them.
        /// </summary>
        public static string HexDigitsOf(string Text)
        {
            StringBuilder Digits = new StringBuilder();
            foreach (char c in Text ?? "")
            {
                if (Uri.IsHexDigit(c) && Digits.Length < MaxDigits)
                    Digits.Append(char.ToUpperInvariant(c));
            }
            return Digits.ToString();
        }

        private static string Group(string Digits)
        {
            StringBuilder Grouped = new StringBuilder();
            for (int i = 0; i < Digits.Length; i++)
            {
                if (i > 0 && i % 2 == 0)
                    Grouped.Append(Delimiter);
                Grouped.Append(Digits[i]);
            }
            return Grouped.ToString();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Control keys (backspace, Ctrl+V, ...) pass; typed text is hex digits only.
            if (!char.IsControl(e.KeyChar) && !Uri.IsHexDigit(e.KeyChar))
                e.Handled = true;
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Regroups the text after any change (typing, pasting, setting Text); TextChanged is
        /// raised once, with the grouped text.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            string Grouped = Group(HexDigitsOf(Text));
            if (Grouped != Text)
            {
                int Caret = Math.Min(SelectionStart, Text.Length);
                int DigitsBeforeCaret = HexDigitsOf(Text.Substring(0, Caret)).Length;
                Text = Grouped;
                SelectionStart = Math.Min(Grouped.Length, DigitsBeforeCaret + Math.Max(0, (DigitsBeforeCaret - 1) / 2));
                return;
            }
            base.OnTextChanged(e);
        }
    }
}
