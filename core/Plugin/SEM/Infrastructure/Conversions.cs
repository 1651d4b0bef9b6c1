using Rendario.Common.Types;
using Rendario.Common.Types.Processing;

namespace Plugin.SEM.Infrastructure
{
    public static class Conversions
    {
        /// <summary>A current, in amperes, to three digits in the prefix that suits it: "1.6 nA".</summary>
        public static string FormatCurrent(double amperes)
        {
            return SIFormatter.Format(amperes, Unit.Ampere, 3);
        }
    }
}
