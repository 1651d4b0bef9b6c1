// Replacement for the maker's types library: units of voltage.
namespace Rendario.Types
{
    public enum VoltUnit
    {
        Volts,
    }
}
