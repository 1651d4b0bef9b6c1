// Replacement for the maker's base library: a stage position with its rotation and tilts.
namespace Rendario.Applications.Perseus.Base.Types
{
    public class Position
    {
        /// <summary>A position in the plane, in meters.</summary>
        public Position(double x, double y)
            : this(new Length(x), new Length(y), null, null, null, null)
        {
        }

        public Position(Length? x, Length? y, Length? z, Angle? r, Angle? at, Angle? bt)
        {
            X = x;
            Y = y;
            Z = z;
            R = r;
            AT = at;
            BT = bt;
        }

        public Length? X { get; }

        public Length? Y { get; }

        public Length? Z { get; }

        public Angle? R { get; }

        public Angle? AT { get; }

        public Angle? BT { get; }
    }
}
