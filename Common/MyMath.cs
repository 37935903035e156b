using System;
using System.Globalization;

namespace Common
{
    public static class MyMath
    {
        /// <summary>
        /// Rounds half away from zero, e.g. 3.46 to one digit gives 3.5.
        /// </summary>
        public static decimal Round(decimal v, int digits)
        {
            return Math.Round(v, digits, MidpointRounding.AwayFromZero);
        }

        public static decimal Round(string v, int digits)
        {
            return Round(decimal.Parse(v, CultureInfo.InvariantCulture), digits);
        }

        /// <summary>
        /// Cuts off what lies past two decimals, e.g. 12.50 x 0.88 gives 11.00.
        /// </summary>
        public static decimal RoundFloor(decimal v)
        {
            return decimal.Truncate(v * 100) / 100;
        }

        public static decimal RoundFloor(string v)
        {
            return RoundFloor(decimal.Parse(v, CultureInfo.InvariantCulture));
        }
    }
}
