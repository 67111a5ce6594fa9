/*
 * Formats byte counts with a unit suffix scaled by powers of 1024 and a chosen number of decimals.
 */
using System;

namespace Dorlenia
{
    public static class NumberFormatUtility
    {
        static readonly string[] SizeSuffixes =
                   { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public static string PrettyFormatByteSize(double value, int decimals = 2, bool showBytesSuffix = true)
        {
            return PrettyFormatByteSize(Convert.ToInt64(value), decimals, showBytesSuffix);
        }

        public static string PrettyFormatByteSize(long value, int decimals = 2, bool showBytesSuffix = true)
        {
            if (decimals < 0)
                decimals = 0;

            // A negative value formats its magnitude with a leading minus and always with the
            // bytes suffix; zero prints 0 with the requested decimals.
            if (value < 0) { return "-" + PrettyFormatByteSize(-value, decimals, true); }
            if (value == 0) { return string.Format("{0:n" + decimals + "} {1}", 0, showBytesSuffix ? "bytes" : ""); }

            // Picks the 1024-power magnitude, then moves up one unit when rounding would show 1000
            // or more. So 1536 gives "1.50 KB", and 1048000 gives 1023.44 KB, which is shown as
            // "1.00 MB".
            int mag = (int)Math.Log(value, 1024);
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            if (Math.Round(adjustedSize, decimals) >= 1000)
            {
                mag += 1;
                adjustedSize /= 1024;
            }

            string suffix = SizeSuffixes[mag];
            if (mag == 0 && !showBytesSuffix)
                suffix = "";

            return string.Format("{0:n" + decimals + "} {1}",
                adjustedSize,
                suffix);
        }
    }
}
