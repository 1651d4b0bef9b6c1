// Replacement for the maker's types library: the physical units that values are shown in.
namespace Rendario.Common.Types
{
    public enum Unit
    {
        Second,
        Meter,
        Ampere,
        Volt,
        ElectronVolt,
        Percent,
        DegreeAngle,
    }
}
