// Stand-in for the host's plug-in SDK: the bytes of a tile layer's data, in all and of its acquired tiles.
namespace Maps.Plugins.Interfaces
{
    public class DataSize
    {
        public DataSize(long total, long acquired)
        {
            Total = total;
            Acquired = acquired;
        }

        public long Total { get; }

        public long Acquired { get; }
    }
}
