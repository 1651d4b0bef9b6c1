// Stand-in for the host's common library: conversions between the maker's quantity types.
using Rendario.Types;
using BaseAngle = Rendario.Applications.Perseus.Base.Types.Angle;
using BaseLength = Rendario.Applications.Perseus.Base.Types.Length;

namespace Maps.Common.Extensions
{
    public static class TypeExtensions
    {
        public static BaseLength ToBaseType(this Length length)
        {
            return new BaseLength(length.GetValue(LinearUnit.Meters));
        }

        public static BaseAngle ToBaseType(this Angle angle)
        {
            return new BaseAngle(angle.GetValue(AngleUnit.Degrees));
        }

        public static Length ToRendarioType(this BaseLength length)
        {
            return new Length(length.Meters, LinearUnit.Meters);
        }
    }
}
