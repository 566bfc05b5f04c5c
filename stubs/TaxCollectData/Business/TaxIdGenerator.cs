// Stand-in for TaxCollectData.Library (the tax organisation's client library): builds the
// 22-character tax id of an invoice.
using System;
using System.Globalization;
using System.Text;

namespace TaxCollectData.Library.Business
{
    /// <summary>
    /// Tax id = memory id (6 characters) + days since 1970-01-01 in hex (5, upper case) + serial in
    /// hex (10, upper case) + a Verhoeff check digit. The check digit is computed over the decimal
    /// digits of the parts: each memory id character as itself if it is a digit, else as its
    /// character code in decimal; then the days in decimal padded to 7 digits and the serial in
    /// decimal padded to 13 digits (the widths of the largest values 5 and 10 hex digits hold).
    /// </summary>
    public class TaxIdGenerator
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        // Verhoeff tables: the multiplication of the dihedral group D5, the position permutation
        // (a permutation applied once more for every further position) and the inverse.
        private static readonly int[,] Multiplication =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            { 1, 2, 3, 4, 0, 6, 7, 8, 9, 5 },
            { 2, 3, 4, 0, 1, 7, 8, 9, 5, 6 },
            { 3, 4, 0, 1, 2, 8, 9, 5, 6, 7 },
            { 4, 0, 1, 2, 3, 9, 5, 6, 7, 8 },
            { 5, 9, 8, 7, 6, 0, 4, 3, 2, 1 },
            { 6, 5, 9, 8, 7, 1, 0, 4, 3, 2 },
            { 7, 6, 5, 9, 8, 2, 1, 0, 4, 3 },
            { 8, 7, 6, 5, 9, 3, 2, 1, 0, 4 },
            { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 }
        };

        private static readonly int[,] Permutation =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            { 1, 5, 7, 6, 2, 8, 3, 0, 9, 4 },
            { 5, 8, 0, 3, 7, 9, 6, 1, 4, 2 },
            { 8, 9, 1, 6, 0, 4, 3, 5, 2, 7 },
            { 9, 4, 5, 3, 1, 2, 6, 8, 7, 0 },
            { 4, 2, 8, 6, 5, 7, 3, 9, 0, 1 },
            { 2, 7, 9, 3, 8, 0, 6, 4, 1, 5 },
            { 7, 0, 4, 6, 9, 1, 3, 2, 5, 8 }
        };

        private static readonly int[] Inverse = { 0, 4, 3, 2, 1, 5, 9, 8, 7, 6 };

        public string GenerateTaxId(string memoryId, long serial, DateTime date)
        {
            if (memoryId == null || memoryId.Length != 6)
                throw new ArgumentException("The memory id must have 6 characters.", nameof(memoryId));

            var days = (date.Date - Epoch).Days;
            if (days < 0 || days > 0xFFFFF)
                throw new ArgumentOutOfRangeException(nameof(date), "The date does not fit in 5 hex digits of days since 1970-01-01.");
            if (serial < 0 || serial > 0xFFFFFFFFFFL)
                throw new ArgumentOutOfRangeException(nameof(serial), "The serial does not fit in 10 hex digits.");

            return Build(memoryId, days, serial);
        }

        /// <summary>True if the tax id is 22 characters and its parts give its check digit.</summary>
        internal static bool IsValid(string taxId)
        {
            if (taxId == null || taxId.Length != 22)
                return false;
            if (!int.TryParse(taxId.Substring(6, 5), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var days))
                return false;
            if (!long.TryParse(taxId.Substring(11, 10), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var serial))
                return false;
            return Build(taxId.Substring(0, 6), days, serial) == taxId;
        }

        private static string Build(string memoryId, int days, long serial)
        {
            var digits = new StringBuilder();
            foreach (var c in memoryId)
            {
                if (c >= '0' && c <= '9')
                    digits.Append(c);
                else
                    digits.Append(((int)c).ToString(CultureInfo.InvariantCulture));
            }

            digits.Append(days.ToString("D7", CultureInfo.InvariantCulture));
            digits.Append(serial.ToString("D13", CultureInfo.InvariantCulture));

            return memoryId
                   + days.ToString("X5", CultureInfo.InvariantCulture)
                   + serial.ToString("X10", CultureInfo.InvariantCulture)
                   + VerhoeffCheckDigit(digits.ToString());
        }

        private static char VerhoeffCheckDigit(string digits)
        {
            var check = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var digit = digits[digits.Length - 1 - i] - '0';
                check = Multiplication[check, Permutation[(i + 1) % 8, digit]];
            }

            return (char)('0' + Inverse[check]);
        }
    }
}
