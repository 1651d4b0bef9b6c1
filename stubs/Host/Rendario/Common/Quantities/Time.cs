// Replacement for the maker's quantities library: a time as the microscope reports it.
namespace Rendario.Common.Quantities
{
    public class Time
    {
        public Time(double seconds)
        {
            Seconds = seconds;
        }

        public double Seconds { get; }

        public Rendario.Types.Dwell ToRendarioType()
        {
            return new Rendario.Types.Dwell(Seconds, Rendario.Types.TimeUnit.Seconds);
        }
    }
}
