using System.Collections.Generic;
using System.ComponentModel;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// What a VolumeScope acquisition adds to a tile set's parameters.
    /// </summary>
    public interface IVsAcquisitionParameters : INotifyPropertyChanged
    {
        IList<IQuadDefinition> Quads { get; }

        /// <summary>The quad that the stitching of the tile set follows.</summary>
        IQuadDefinition ReferenceQuad { get; set; }

        BeamType BeamType { get; }

        bool UseCustomBeamCurrent { get; set; }

        bool UseBeamMode { get; set; }

        BeamMode? BeamMode { get; set; }

        bool DriftCorrected { get; set; }

        /// <summary>The tile set is acquired after every Nth cut.</summary>
        int AcquireEveryNthCut { get; set; }

        /// <summary>The drift found over the whole job, in meters.</summary>
        DoublePair LongTermDriftCorrection { get; set; }

        /// <summary>The drift corrections of the last acquisitions, in meters.</summary>
        IList<DoublePair> LastCorrections { get; }
    }
}
