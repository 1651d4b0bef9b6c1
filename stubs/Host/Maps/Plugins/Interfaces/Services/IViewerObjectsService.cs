// Stand-in for the host's plug-in SDK: objects that a plug-in draws over the viewer.
namespace Maps.Plugins.Interfaces.Services
{
    public interface IViewerObjectsService
    {
        void AddObject(object viewerObject);

        void RemoveObject(object viewerObject);
    }
}
