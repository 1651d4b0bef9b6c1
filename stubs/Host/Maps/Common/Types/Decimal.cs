// Stand-in for the host's common library: comparison of doubles within a tolerance.
using System;

namespace Maps.Common.Types
{
    public static class Decimal
    {
        public static bool DoubleEqualsWithDelta(double first, double second, double delta)
        {
            return Math.Abs(first - second) <= delta;
        }
    }
}
