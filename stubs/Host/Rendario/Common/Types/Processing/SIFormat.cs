// Replacement for the maker's types library: the layout of formatted SI text.
namespace Rendario.Common.Types.Processing
{
    public enum SIFormat
    {
        Default,
    }
}
