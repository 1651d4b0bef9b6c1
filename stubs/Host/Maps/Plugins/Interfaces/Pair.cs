// Stand-in for the host's plug-in SDK: two values of one type, such as a width and a height.
namespace Maps.Plugins.Interfaces
{
    public class Pair<T>
    {
        public Pair(T x, T y)
        {
            X = x;
            Y = y;
        }

        public T X { get; set; }

        public T Y { get; set; }
    }

    public static class Pair
    {
        public static Pair<T> Create<T>(T x, T y)
        {
            return new Pair<T>(x, y);
        }
    }
}
