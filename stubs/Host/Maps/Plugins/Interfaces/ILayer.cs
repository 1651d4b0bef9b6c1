// Stand-in for the host's plug-in SDK: a layer of the project.
using System;
using Maps.Plugins.DataTypes;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces
{
    public interface ILayer
    {
        Guid Guid { get; }

        Position Origin { get; set; }

        LayerPermission Permissions { get; set; }

        /// <summary>8 or 16 bits of grey.</summary>
        LayerPixelFormat PixelFormat { get; set; }
    }
}
