// Stand-in for the host's plug-in SDK: one tile of a tile layer and its acquisition state.
namespace Maps.Plugins.Interfaces
{
    public interface ITile
    {
        bool Acquired { get; }

        bool InProgress { get; }

        bool Queued { get; }
    }
}
