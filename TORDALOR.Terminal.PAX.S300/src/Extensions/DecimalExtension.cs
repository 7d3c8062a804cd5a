/*
 * Converts a decimal amount to a whole-number string of hundredths by scaling by 100 and cutting
 * off any fraction, without rounding.
 */
using System;
using System.Globalization;
using System.Linq;

namespace TORDALOR.Terminal.PAX.S300.Extensions
{
    public static class DecimalExtension
    {
        /// <summary>
        /// Example: 12.345m becomes "1234.500" after scaling and then "1234". -1.005m gives "-100",
        /// so negative values are also cut toward zero.
        /// </summary>
        public static String ToPennies(this Decimal amount)
        {
            var pennies = (amount * 100).ToString(CultureInfo.InvariantCulture);

            if (pennies.Contains('.'))
            {
                pennies = pennies.Substring(0, pennies.IndexOf('.'));
            }            

            return pennies;
        }
    }
}
