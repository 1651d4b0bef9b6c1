// Stand-in for the host's plug-in SDK: the project viewer.
using Maps.Common.PerseusBase;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IViewerService
    {
        bool ContainsFully(FovRectangle fov);

        void CenterOn(FovRectangle fov, bool animate);

        void CenterAndZoomOn(FovRectangle fov, bool animate = true);
    }
}
