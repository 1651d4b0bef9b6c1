// Stand-in for the host's common library: conversions between the maker's quantity types. The host's tile layers
// keep their lengths and positions in the base library's types, so those convert to themselves.
using Rendario.Types;
using BaseAngle = Rendario.Applications.Perseus.Base.Types.Angle;
using BaseLength = Rendario.Applications.Perseus.Base.Types.Length;
using BasePosition = Rendario.Applications.Perseus.Base.Types.Position;

namespace Maps.Common.Extensions
{
    public static class TypeExtensions
    {
        public static Maps.Common.PerseusBase.Limits<BaseLength> ToBaseType(this Rendario.Applications.SAL.Limits<Rendario.Common.Quantities.Length> limits)
        {
            return new Maps.Common.PerseusBase.Limits<BaseLength>(new BaseLength(limits.Min.Value), new BaseLength(limits.Max.Value));
        }

        public static Rendario.Common.Quantities.Angle ToQuantity(this BaseAngle angle)
        {
            return new Rendario.Common.Quantities.Angle(angle.Degrees);
        }

        public static BaseAngle ToBaseType(this Rendario.Common.Quantities.Angle angle)
        {
            return new BaseAngle(angle.Value);
        }

        public static Rendario.Common.Quantities.Length ToQuantity(this BaseLength length)
        {
            return new Rendario.Common.Quantities.Length(length.Meters);
        }

        public static BaseLength ToBaseType(this Length length)
        {
            return new BaseLength(length.GetValue(LinearUnit.Meters));
        }

        public static BaseLength ToBaseType(this BaseLength length)
        {
            return length;
        }

        public static BasePosition ToBaseType(this BasePosition position)
        {
            return position;
        }

        public static BaseLength ToPluginType(this BaseLength length)
        {
            return length;
        }

        public static BaseAngle ToBaseType(this Angle angle)
        {
            return new BaseAngle(angle.GetValue(AngleUnit.Degrees));
        }

        public static Length ToRendarioType(this BaseLength length)
        {
            return new Length(length.Meters, LinearUnit.Meters);
        }

        /// <summary>A fraction as a percentage: 0.15 gives 15 %.</summary>
        public static Percentage ToRendarioType(this double fraction)
        {
            return new Percentage(fraction * 100);
        }

        public static BasePosition ToPluginType(this BasePosition position)
        {
            return position;
        }

        public static BaseAngle ToBaseType(this BaseAngle angle)
        {
            return angle;
        }

        public static BaseAngle ToPluginType(this Angle angle)
        {
            return angle.ToBaseType();
        }

        public static Angle ToRendarioType(this BaseAngle angle)
        {
            return new Angle(angle.Degrees, AngleUnit.Degrees);
        }

        public static Maps.Plugins.DataTypes.LayerPermission SetFlag(this Maps.Plugins.DataTypes.LayerPermission permissions, params Maps.Plugins.DataTypes.LayerPermission[] flags)
        {
            foreach (var flag in flags)
            {
                permissions |= flag;
            }
            return permissions;
        }

        public static Maps.Plugins.DataTypes.LayerPermission UnsetFlag(this Maps.Plugins.DataTypes.LayerPermission permissions, params Maps.Plugins.DataTypes.LayerPermission[] flags)
        {
            foreach (var flag in flags)
            {
                permissions &= ~flag;
            }
            return permissions;
        }

        public static PointLength ToPointLength(this BasePosition position)
        {
            return new PointLength(position.X?.ToRendarioType(), position.Y?.ToRendarioType());
        }
    }
}
