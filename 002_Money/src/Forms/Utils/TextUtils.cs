/*
 * Checks that text is a non-negative amount with at most two decimal places. Empty text or a lone
 * decimal separator passes as zero, so a partly typed entry is accepted. For example, 12.34
 * passes, while 12.345 and -1 fail.
 */
using System;

namespace Money.Forms.Utils
{
    public static class TextUtils
    {


        public static bool IsPositiveDecimal(this string s, out decimal d)
        {
            string separator = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator;
            if (s == separator || s.Length == 0)
            {
                d = 0;
                return true;
            }
            if (Decimal.TryParse(s, out d))
            {
                if (d >= 0 && Decimal.Remainder(d, new Decimal(0.01)) == 0)
                    return true;
                return false;
            }
            return false;
        }
    }
}
