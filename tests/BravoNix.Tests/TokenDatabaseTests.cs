/*
 * Writes a four-row CSV to a temp file and points the TokenCSVFile setting at it. It then checks
 * that TokenDatabase loads only complete, valid rows and hands them out in file order. A token can
 * be returned only with its own ID and UUID. On Stop the rows left unused are written back to the
 * file.
 */
using System.IO;
using System.Linq;
using BravoNix;
using Xunit;

namespace BravoNix.Tests
{
    public class TokenDatabaseTests
    {
        private static readonly string Token = new string('T', 64);

        [Fact]
        public void TokensAreTakenReturnedAndTheRestSaved()
        {
            string csv = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            // Row 2 has braces around its UUID, row 3 has an invalid UUID and row 4 has no token
            // column, so only rows 1 and 2 load.
            File.WriteAllLines(csv, new[] {
                "\"1\",\"01234567-89ab-cdef-0123-456789abcdef\",\"" + Token + "\"",
                "\"2\",\"{11234567-89ab-cdef-0123-456789abcdef}\",\"" + Token + "\"",
                "\"3\",\"not-a-uuid\",\"" + Token + "\"",
                "\"4\",\"21234567-89ab-cdef-0123-456789abcdef\"" });
            // This is set before GetDB, so the database reads this file.
            BravoNix.Properties.Settings.Default.TokenCSVFile = csv;
            TokenDatabase db = TokenDatabase.GetDB();
            Assert.Equal(2, db.GetTokenCount());

            string id, uuid, b64;
            Assert.True(db.GetTokenData(out id, out uuid, out b64));
            Assert.Equal("1", id);
            Assert.Equal("01234567-89ab-cdef-0123-456789abcdef", uuid);
            // An ID and UUID that were never handed out are refused.
            Assert.False(db.ReturnTokenData("9", "bad", Token));
            Assert.True(db.ReturnTokenData(id, uuid, b64));
            // The returned row 1 does not come out first, so the next token is row 2.
            Assert.True(db.GetTokenData(out id, out uuid, out b64));
            Assert.Equal("2", id);
            Assert.Equal("11234567-89ab-cdef-0123-456789abcdef", uuid);
            db.Stop();

            string[] saved = File.ReadAllLines(csv);
            // Row 2 was taken, so only the returned row 1 is saved.
            Assert.Single(saved);
            Assert.StartsWith("\"1\",\"01234567-89ab-cdef-0123-456789abcdef\"", saved[0]);
            // GetDB returns the same instance after Stop, and it still holds row 1 until that is
            // taken.
            Assert.Same(db, TokenDatabase.GetDB());
            Assert.True(db.GetTokenData(out id, out uuid, out b64));
            Assert.False(db.GetTokenData(out id, out uuid, out b64));
        }
    }
}
