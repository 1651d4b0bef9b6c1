/*
 * Holds what an autofunctions run needs for one tile layer: which autofunctions, where, with which
 * beam and quads, and the optics to work with.
 */
using System;
using System.Collections.Generic;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs
{
    /// <summary>
    /// Autofunctions to run at a position, for a tile layer; on the whole tile set or once, here.
    /// </summary>
    public class AutofunctionsJobParameters
    {
        public AutofunctionsJobParameters(Guid tileLayerGuid, Guid? jobGuid)
        {
            TileLayerGuid = tileLayerGuid;
            // A given job id is kept; null gets a freshly generated one.
            Guid = jobGuid ?? Guid.NewGuid();
        }

        public Guid Guid { get; }

        public Guid TileLayerGuid { get; }

        public bool RunsOnTileset { get; set; }

        public List<IAutofunctionDefinition> Autofunctions { get; set; } = new List<IAutofunctionDefinition>();

        public AcquisitionPosition AcquisitionPosition { get; set; }

        public BeamType BeamType { get; set; }

        public int ReferenceQuad { get; set; }

        public List<int> SelectedQuads { get; set; } = new List<int>();

        public AbsoluteOpticalSettings WorkOpticalSettings { get; set; }
    }
}
