/*
 * Trims text and returns "0" when nothing is left. For example, " 12 " becomes "12". A null input
 * throws when Trim is called.
 */
namespace SeldaVia.Accounting.Controllers.Moaddian
{
    public static class Utilities
    {
        public static string ZeroIfEmpty(this string txt)
        {
            txt = txt.Trim();
            return string.IsNullOrEmpty(txt) ? "0" : txt;
        }
    }
}
