// Replacement for the maker's types library: formats values with an SI prefix and unit, and parses such text.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rendario.Common.Types.Processing
{
    public static class SIFormatter
    {
        private static readonly SIPrefix[] Prefixes = { SIPrefix.Pico, SIPrefix.Nano, SIPrefix.Micro, SIPrefix.Milli, SIPrefix.Unity, SIPrefix.Kilo, SIPrefix.Tera };

        private static readonly Regex Number = new Regex(@"^\s*([-+]?(\d+([.,]\d*)?|[.,]\d+)([eE][-+]?\d+)?)\s*(.*?)\s*$");

        /// <summary>
        /// Reads a number followed by an optional prefix and unit symbol ("12.5 µm", "12.5u", "3 kV"). A number
        /// with neither is read in the given prefix; one with the unit alone is read in base units.
        /// </summary>
        public static bool TryParse(string text, Unit unit, SIPrefix prefix, out double value)
        {
            value = double.NaN;
            var match = Number.Match(text ?? "");
            if (!match.Success || !double.TryParse(match.Groups[1].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                return false;
            }
            var rest = match.Groups[5].Value;
            var symbol = Symbol(unit);
            if (rest.Length == 0)
            {
                value = number * Factor(prefix);
                return true;
            }
            if (rest == symbol)
            {
                value = number;
                return true;
            }
            var named = Prefixes.Where(p => p != SIPrefix.Unity).FirstOrDefault(p => rest.StartsWith(Letter(p)) || (p == SIPrefix.Micro && rest.StartsWith("u")));
            if (named == default(SIPrefix) || (rest.Length > 1 && rest.Substring(1).Trim() != symbol))
            {
                return false;
            }
            value = number * Factor(named);
            return true;
        }

        /// <summary>
        /// Shows the value in the largest prefix from minimum to maximum that keeps it at or above one, or in the
        /// default prefix when the value is zero. A precision rounds the value to a multiple of it first. Digits
        /// are the most decimals shown, trailing zeros dropped; none means as many as the value needs.
        /// </summary>
        public static string Format(double value, Unit unit, SIFormat format, SIPrefix minimum, SIPrefix maximum, SIPrefix defaultPrefix, int digits, double precision, double maximumMagnitude, bool useGrouping)
        {
            if (!double.IsNaN(precision) && precision > 0)
            {
                value = Math.Round(value / precision) * precision;
            }
            var prefix = Choose(value, minimum, maximum, defaultPrefix, unit);
            var mantissa = value / Factor(prefix);
            var text = digits > 0 ? Math.Round(mantissa, digits).ToString("0." + new string('#', digits), CultureInfo.InvariantCulture) : mantissa.ToString("G15", CultureInfo.InvariantCulture);
            return text + " " + Letter(prefix) + Symbol(unit);
        }

        /// <summary>
        /// Shows the value with the given number of significant digits in the prefix that suits its magnitude.
        /// </summary>
        public static string Format(double value, Unit unit, int digits)
        {
            var prefix = Choose(value, Prefixes.First(), Prefixes.Last(), SIPrefix.Unity, unit);
            var mantissa = value / Factor(prefix);
            if (mantissa != 0 && digits > 0)
            {
                var scale = Math.Pow(10, digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(mantissa))));
                mantissa = Math.Round(mantissa * scale) / scale;
            }
            return mantissa.ToString("G15", CultureInfo.InvariantCulture) + " " + Letter(prefix) + Symbol(unit);
        }

        private static SIPrefix Choose(double value, SIPrefix minimum, SIPrefix maximum, SIPrefix defaultPrefix, Unit unit)
        {
            if (unit == Unit.Percent || unit == Unit.DegreeAngle)
            {
                return SIPrefix.Unity;
            }
            var allowed = Prefixes.Where(p => p >= minimum && p <= maximum).ToArray();
            if (value == 0 || double.IsInfinity(value))
            {
                return allowed.Contains(defaultPrefix) ? defaultPrefix : allowed.Contains(SIPrefix.Unity) ? SIPrefix.Unity : allowed[0];
            }
            var fit = allowed.Where(p => Math.Abs(value) / Factor(p) >= 1 - 1e-12).Select(p => (SIPrefix?)p).LastOrDefault();
            return fit ?? allowed[0];
        }

        private static double Factor(SIPrefix prefix)
        {
            return prefix == SIPrefix.None ? 1 : Math.Pow(10, (int)prefix);
        }

        private static string Letter(SIPrefix prefix)
        {
            switch (prefix)
            {
                case SIPrefix.Pico: return "p";
                case SIPrefix.Nano: return "n";
                case SIPrefix.Micro: return "µ";
                case SIPrefix.Milli: return "m";
                case SIPrefix.Kilo: return "k";
                case SIPrefix.Tera: return "T";
                default: return "";
            }
        }

        private static string Symbol(Unit unit)
        {
            switch (unit)
            {
                case Unit.Second: return "s";
                case Unit.Meter: return "m";
                case Unit.Ampere: return "A";
                case Unit.Volt: return "V";
                case Unit.ElectronVolt: return "eV";
                case Unit.Percent: return "%";
                default: return "°";
            }
        }
    }
}
