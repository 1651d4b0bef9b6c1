// Replacement for the maker's microscope abstraction layer: the range a microscope value may take.
namespace Rendario.Applications.SAL
{
    public class Limits<T>
    {
        public Limits(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; }

        public T Max { get; }
    }
}
