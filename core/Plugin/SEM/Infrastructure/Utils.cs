using System;

namespace Plugin.SEM.Infrastructure
{
    public static class Utils
    {
        /// <summary>Whether two voltages, in volts, are within 10 V, as the microscope sets them.</summary>
        public static bool AreVoltagesTheSame(double first, double second)
        {
            return Math.Abs(first - second) < 10;
        }

        /// <summary>Whether two depths, in meters, are within 0.1 nm.</summary>
        public static bool AreDepthsTheSame(double first, double second)
        {
            return Math.Abs(first - second) < 1e-10;
        }

        public static bool DoublesAreCloseEnough(double first, double second, double precision)
        {
            return Math.Abs(first - second) <= precision;
        }

        /// <summary>Whether the two agree to a millionth of the larger, as lengths in meters must.</summary>
        public static bool DoublesAreCloseEnough2(double first, double second)
        {
            return Math.Abs(first - second) <= 1e-6 * Math.Max(Math.Abs(first), Math.Abs(second));
        }
    }
}
