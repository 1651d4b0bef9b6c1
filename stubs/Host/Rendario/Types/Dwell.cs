// Replacement for the maker's types library: the time the beam dwells on a pixel.
using System;
using System.Globalization;

namespace Rendario.Types
{
    public class Dwell
    {
        private readonly double seconds;

        public Dwell(double value, TimeUnit unit)
        {
            seconds = value * Factor(unit);
        }

        public Dwell(TimeSpan time) : this(time.TotalSeconds, TimeUnit.Seconds)
        {
        }

        public static Dwell Zero { get; } = new Dwell(0, TimeUnit.Seconds);

        public TimeSpan GetTimeSpan() => TimeSpan.FromSeconds(seconds);

        /// <summary>The dwell time in seconds.</summary>
        public double RawValue => seconds;

        public static Dwell operator +(Dwell first, Dwell second) => new Dwell(first.seconds + second.seconds, TimeUnit.Seconds);

        public static Dwell operator -(Dwell first, Dwell second) => new Dwell(first.seconds - second.seconds, TimeUnit.Seconds);

        public static bool operator <(Dwell first, Dwell second) => first.seconds < second.seconds;

        public static bool operator >(Dwell first, Dwell second) => first.seconds > second.seconds;

        public static bool operator ==(Dwell first, Dwell second) => ReferenceEquals(first, null) ? ReferenceEquals(second, null) : first.Equals(second);

        public static bool operator !=(Dwell first, Dwell second) => !(first == second);

        public override bool Equals(object obj) => obj is Dwell other && other.seconds == seconds;

        public override int GetHashCode() => seconds.GetHashCode();

        /// <summary>The value in microseconds, in the given number format.</summary>
        public string ToString(string format)
        {
            return (seconds / Factor(TimeUnit.MicroSeconds)).ToString(format, CultureInfo.InvariantCulture);
        }

        public override string ToString() => ToString("0.####") + " µs";

        private static double Factor(TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.MilliSeconds: return 1e-3;
                case TimeUnit.MicroSeconds: return 1e-6;
                case TimeUnit.NanoSeconds: return 1e-9;
                default: return 1;
            }
        }
    }
}
