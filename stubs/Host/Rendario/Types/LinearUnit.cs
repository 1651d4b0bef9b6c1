// Replacement for the maker's types library: units of length.
namespace Rendario.Types
{
    public enum LinearUnit
    {
        Meters,
        Millimeters,
        Micrometers,
        Nanometers,
    }
}
