// Stand-in for the host program: the objects drawn over the viewer.
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class ViewerObjects : IViewerObjectsService
    {
        public List<object> Shown { get; } = new List<object>();

        public void AddObject(object viewerObject)
        {
            Shown.Add(viewerObject);
        }

        public void RemoveObject(object viewerObject)
        {
            Shown.Remove(viewerObject);
        }
    }
}
