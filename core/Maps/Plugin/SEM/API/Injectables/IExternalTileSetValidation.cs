using System;
using System.Collections.Generic;
using System.Drawing;

namespace Maps.Plugin.SEM.API.Injectables
{
    public interface IExternalTileSetValidation
    {
        /// <summary>The scan resolutions that the tile layer may use, of those given.</summary>
        IEnumerable<Size> FilterScanResolutionsIfNeeded(Guid tileLayerGuid, List<Size> resolutions);

        /// <summary>Whether the tile layer must be acquired in 16 bits, and why.</summary>
        bool Is16BitAcquisitionForced(Guid tileLayerGuid, out string reason);

        /// <summary>Whether auto contrast and brightness may not run on the tile layer, why, and how to lift that.</summary>
        bool IsAutoContrastDisabled(Guid tileLayerGuid, out string reason, out Action<Guid> clear);
    }
}
