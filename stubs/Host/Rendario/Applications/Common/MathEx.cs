// Replacement for the maker's application library: plane geometry.
using System;

namespace Rendario.Applications.Common
{
    public static class MathEx
    {
        /// <summary>Turns the point about the origin by the angle, in degrees, counter-clockwise.</summary>
        public static void Rotate2DPoint(double angleDegrees, double x, double y, out double newX, out double newY)
        {
            var angle = angleDegrees * Math.PI / 180;
            newX = x * Math.Cos(angle) - y * Math.Sin(angle);
            newY = x * Math.Sin(angle) + y * Math.Cos(angle);
        }
    }
}
