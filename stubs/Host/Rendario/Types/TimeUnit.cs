// Replacement for the maker's types library: units of time.
namespace Rendario.Types
{
    public enum TimeUnit
    {
        Seconds,
        MilliSeconds,
        MicroSeconds,
        NanoSeconds,
    }
}
