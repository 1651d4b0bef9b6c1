// Replacement for the maker's types library: SI prefixes, each valued by its power of ten.
namespace Rendario.Common.Types
{
    public enum SIPrefix
    {
        Pico = -12,
        Nano = -9,
        Micro = -6,
        Milli = -3,
        Unity = 0,
        Kilo = 3,
        Tera = 12,
        None = 100,
    }
}
