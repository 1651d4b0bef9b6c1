using System;

namespace Plugin.SEM.Interfaces.EventArgs
{
    /// <summary>
    /// The plane of a project's tile layer whose processing state changed.
    /// </summary>
    public class PlaneStatusUpdateEventArgs : System.EventArgs
    {
        public PlaneStatusUpdateEventArgs(Guid projectGuid, Guid layerGuid, int planeIndex)
        {
            ProjectGuid = projectGuid;
            LayerGuid = layerGuid;
            PlaneIndex = planeIndex;
        }

        public Guid ProjectGuid { get; }

        public Guid LayerGuid { get; }

        public int PlaneIndex { get; }
    }
}
