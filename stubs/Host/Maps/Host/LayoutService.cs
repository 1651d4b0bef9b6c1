// Stand-in for the host program: the panel layout on screen.
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class LayoutService : ILayoutService
    {
        public LayoutService()
        {
            CurrentLayout = DefaultLayout;
        }

        public ILayout DefaultLayout { get; } = new Layout("Default");

        public ILayout VolumeScopeLayout { get; } = new Layout("VolumeScope");

        public ILayout CurrentLayout { get; private set; }

        public bool TilesXYLocked { get; set; }

        public bool TileHFWLocked { get; set; }

        public bool TotalHFWLocked { get; set; }

        public void SwitchToLayout(ILayout layout)
        {
            CurrentLayout = layout;
        }
    }
}
