// Stand-in for the host's plug-in SDK: switches the host's panel layout.
namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayoutService
    {
        ILayout DefaultLayout { get; }

        ILayout VolumeScopeLayout { get; }

        void SwitchToLayout(ILayout layout);

        /// <summary>Which of the grid's dimensions stays as it is when another changes: the tile count, the tile's
        /// field width or the grid's total field width.</summary>
        bool TilesXYLocked { get; set; }

        bool TileHFWLocked { get; set; }

        bool TotalHFWLocked { get; set; }
    }
}
