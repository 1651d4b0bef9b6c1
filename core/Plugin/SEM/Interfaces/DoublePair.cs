/*
 * A mutable pair of doubles; both properties start at 0.
 */
namespace Plugin.SEM.Interfaces
{
    public class DoublePair
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
