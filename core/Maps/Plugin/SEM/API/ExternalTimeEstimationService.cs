using System;

namespace Maps.Plugin.SEM.API
{
    public class ExternalTimeEstimationService
    {
        /// <summary>Raised with a tile layer's guid when its acquisition time changes.</summary>
        public event EventHandler<Guid> TimeEstimationChanged;
    }
}
