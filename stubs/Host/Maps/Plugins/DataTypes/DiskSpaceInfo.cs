// Stand-in for the host's plug-in SDK: the disk space a tile set still needs, what is free and the tile set's whole size.
namespace Maps.Plugins.DataTypes
{
    public class DiskSpaceInfo
    {
        public DiskSpaceInfo(long spaceNeeded, long spaceAvailable, long totalSpace)
        {
            SpaceNeeded = spaceNeeded;
            SpaceAvailable = spaceAvailable;
            TotalSpace = totalSpace;
        }

        public long SpaceNeeded { get; }

        public long SpaceAvailable { get; }

        public long TotalSpace { get; }
    }
}
