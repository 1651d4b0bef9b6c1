// Replacement for the maker's metadata library: the stage position at which an image was taken.
using Rendario.Types;

namespace Rendario.Common.Metadata
{
    public class StagePosition
    {
        public Length X { get; set; }

        public Length Y { get; set; }

        public Length Z { get; set; }

        public Angle Rotation { get; set; }
    }
}
