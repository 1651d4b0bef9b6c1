using System;
using System.Collections.Generic;
using Maps.Plugin.SEM.API.Injectables;

namespace Maps.Plugin.SEM.API
{
    public class ExternalTileSetValidationService
    {
        /// <summary>Raised with a tile layer's guid when its parameters are to be checked again.</summary>
        public event EventHandler<Guid> ValidationRequested;

        public IList<IExternalTileSetValidation> Validations { get; } = new List<IExternalTileSetValidation>();
    }
}
