// Stand-in for the host's common library: the range a value may take, in the base library's types.
namespace Maps.Common.PerseusBase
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
