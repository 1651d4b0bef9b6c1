// Stand-in for the host's plug-in SDK: the order in which a tile layer's tiles are acquired.
namespace Maps.Plugins.DataTypes
{
    public enum TileAcquisitionOrder
    {
        MeanderX,
        SpiralOut,
    }
}
