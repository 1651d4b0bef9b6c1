/*
 * Holds a flag per tile layer guid saying whether the next job acquires that layer. It also
 * exposes an event that carries a tile layer.
 */
using System;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Which tile sets the next job acquires.
    /// </summary>
    public interface IJobAcquisitionSelectionService
    {
        event EventHandler<EventArgs<ITileLayer>> CheckedForAcquisitionChanged;

        bool GetFlag_IsPlannedForAcquisition(Guid tileLayerGuid);

        void SetFlag_IsPlannedForAcquisition(Guid tileLayerGuid, bool value);
    }
}
