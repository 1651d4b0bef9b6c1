// Stand-in for the host's plug-in SDK: the layers of the open project.
using Maps.Common.PerseusBase;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayersManagerService
    {
        ILayer ImportImage(string imagePath, string name, FovRectangle fov);

        /// <summary>The layer of the project with that guid, or null.</summary>
        ILayer GetLayer(System.Guid layerGuid);
    }
}
