/*
 * Keeps at most one focus interpolation object on the viewer. Showing a new one first removes the
 * previous one, and hiding removes the object and forgets it.
 */
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Model.Project;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Shows a tile set's focus points over the viewer, one at a time.
    /// </summary>
    public class Interpolation
    {
        private readonly IViewerObjectsService viewerObjectsService;
        private object shown;

        public Interpolation(IViewerObjectsService viewerObjectsService)
        {
            this.viewerObjectsService = viewerObjectsService;
        }

        public void ShowWDInterpolation(FocusInterpolationData data, ITileLayer tileLayer)
        {
            // Removing the old object first means two never stay on the viewer together.
            HideWDInterpolation();
            shown = data;
            viewerObjectsService.AddObject(shown);
        }

        public void HideWDInterpolation()
        {
            // The null check makes hiding harmless to repeat: a second call, or one before any
            // show, does nothing.
            if (shown != null)
            {
                viewerObjectsService.RemoveObject(shown);
                shown = null;
            }
        }
    }
}
