// Stand-in for the host's common library: the sizes of a row of overlapping tiles. n tiles of size t that overlap
// by the share p cover t + (n - 1) * t * (1 - p).
using System;
using Rendario.Types;

namespace Maps.Common.TilingMath
{
    public static class StagePositioning
    {
        public static Length GetTotalSize(uint tileCount, Length tileSize, Percentage overlap)
        {
            return tileSize * (1 + (tileCount - 1.0) * Step(overlap));
        }

        public static Length GetTileSize(uint tileCount, Length totalSize, Percentage overlap)
        {
            return totalSize / (1 + (tileCount - 1.0) * Step(overlap));
        }

        /// <summary>The fewest tiles that cover the total size; at least one.</summary>
        public static uint GetTileCount(Length tileSize, Length totalSize, Percentage overlap)
        {
            var meters = tileSize.GetValue(LinearUnit.Meters);
            var steps = (totalSize.GetValue(LinearUnit.Meters) - meters) / (meters * Step(overlap));
            return (uint)Math.Max(1, Math.Ceiling(Math.Round(steps, 9)) + 1);
        }

        private static double Step(Percentage overlap)
        {
            return 1 - overlap.RawValue / 100;
        }
    }
}
