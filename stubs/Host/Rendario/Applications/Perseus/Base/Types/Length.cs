// Replacement for the maker's base library: a length in meters.
namespace Rendario.Applications.Perseus.Base.Types
{
    public struct Length
    {
        public Length(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
    }
}
