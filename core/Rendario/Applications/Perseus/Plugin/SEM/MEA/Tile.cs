using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// One tile of a tile set as a job acquires it: its column (X) and row (Y), and its centre on the stage, in meters.
    /// </summary>
    public class Tile
    {
        public Tile(Pair<int> index, double centerX, double centerY)
        {
            Index = index;
            CenterX = centerX;
            CenterY = centerY;
        }

        public Pair<int> Index { get; }

        public double CenterX { get; }

        public double CenterY { get; }
    }
}
