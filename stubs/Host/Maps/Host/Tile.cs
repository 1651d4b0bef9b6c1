// Stand-in for the host program: one tile and its acquisition state, as the caller sets it.
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class Tile : ITile
    {
        public bool Acquired { get; set; }

        public bool InProgress { get; set; }

        public bool Queued { get; set; }
    }
}
