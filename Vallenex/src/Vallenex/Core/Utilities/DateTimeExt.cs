/*
 * Returns the earlier or later of two DateTime values, compared by ticks. When the values are
 * equal, both methods return the second argument.
 */
using System;

namespace Vallenex.Core.Utilities
{
    public static class DateTimeExt
    {
        public static DateTime Min(DateTime a, DateTime b)
        {
            if (a < b)
                return a;
            return b;
        }

        public static DateTime Max(DateTime a, DateTime b)
        {
            if (a > b)
                return a;
            return b;
        }
    }
}
