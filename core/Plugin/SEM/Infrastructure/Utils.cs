using System;

namespace Plugin.SEM.Infrastructure
{
    public static class Utils
    {
        public static bool DoublesAreCloseEnough(double first, double second, double precision)
        {
            return Math.Abs(first - second) <= precision;
        }
    }
}
