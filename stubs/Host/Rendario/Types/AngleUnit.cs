// Replacement for the maker's types library: units of angle.
namespace Rendario.Types
{
    public enum AngleUnit
    {
        Degrees,
    }
}
