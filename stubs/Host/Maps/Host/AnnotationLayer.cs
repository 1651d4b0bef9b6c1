// Stand-in for the host program: an annotation layer as the caller places it.
using System;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Host
{
    public class AnnotationLayer : IAnnotationLayer
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public bool Visible { get; set; } = true;

        public ILayerGroup Group { get; set; }

        public string Name { get; set; }

        /// <summary>The rectangle's sides, in meters, and its turn, in degrees.</summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public double Angle { get; set; }

        public Position Origin { get; set; }

        public LayerPermission Permissions { get; set; } = LayerPermission.All;

        public LayerPixelFormat PixelFormat { get; set; } = new LayerPixelFormat(8);
    }
}
