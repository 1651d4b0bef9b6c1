/*
 * Carries only a parameterless event for changes to disk space estimates.
 */
using System;

namespace Maps.Plugin.SEM.API
{
    public class ExternalDiskSpaceEstimationService
    {
        public event EventHandler DiskSpaceEstimationChanged;
    }
}
