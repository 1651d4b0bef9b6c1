// Stand-in for the host program: the viewer and the part of the project it shows, an unrotated rectangle.
using System;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class Viewer : IViewerService
    {
        public FovRectangle View { get; set; } = new FovRectangle(0, 0, 1e-3, 1e-3, 0);

        public bool ContainsFully(FovRectangle fov)
        {
            var bounds = Bounds(fov);
            return Math.Abs(bounds.CenterX - View.CenterX) + bounds.Width / 2 <= View.Width / 2
                && Math.Abs(bounds.CenterY - View.CenterY) + bounds.Height / 2 <= View.Height / 2;
        }

        public void CenterOn(FovRectangle fov, bool animate)
        {
            View = new FovRectangle(fov.CenterX, fov.CenterY, View.Width, View.Height, 0);
        }

        public void CenterAndZoomOn(FovRectangle fov, bool animate)
        {
            View = Bounds(fov);
        }

        private static FovRectangle Bounds(FovRectangle fov)
        {
            var radians = fov.RotationDegrees * Math.PI / 180;
            var cos = Math.Abs(Math.Cos(radians));
            var sin = Math.Abs(Math.Sin(radians));
            return new FovRectangle(fov.CenterX, fov.CenterY, fov.Width * cos + fov.Height * sin, fov.Width * sin + fov.Height * cos, 0);
        }
    }
}
