// Replacement for the maker's types library: units of current.
namespace Rendario.Types
{
    public enum AmpereUnit
    {
        Ampere,
    }
}
