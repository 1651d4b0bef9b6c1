namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// The reduced areas' manager, which the tile-set pages are handed; the pages keep it and reach the reduced
    /// areas through ILayerToReducedAreaLink.
    /// </summary>
    public class ReducedAreaManager
    {
    }
}
