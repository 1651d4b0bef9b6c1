// Stand-in for the host's common library: a field of view in the project, its center and size in meters.
namespace Maps.Common.PerseusBase
{
    public class FovRectangle
    {
        public FovRectangle(double centerX, double centerY, double width, double height, double rotationDegrees)
        {
            CenterX = centerX;
            CenterY = centerY;
            Width = width;
            Height = height;
            RotationDegrees = rotationDegrees;
        }

        public double CenterX { get; }

        public double CenterY { get; }

        public double Width { get; }

        public double Height { get; }

        public double RotationDegrees { get; }
    }
}
