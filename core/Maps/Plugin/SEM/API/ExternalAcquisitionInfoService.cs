/*
 * Holds the acquisition-info providers that other plug-ins add to Infos;
 * GetExternalAcqusitionInfos hands back that same list, not a copy.
 */
using System;
using System.Collections.Generic;
using Maps.Plugin.SEM.API.Injectables;

namespace Maps.Plugin.SEM.API
{
    public class ExternalAcquisitionInfoService
    {
        public event EventHandler ExternalAcquisitionInfoChanged;

        public IList<IExternalAcquisitionInfo> Infos { get; } = new List<IExternalAcquisitionInfo>();

        public IEnumerable<IExternalAcquisitionInfo> GetExternalAcqusitionInfos()
        {
            return Infos;
        }
    }
}
