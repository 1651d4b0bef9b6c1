/*
 * VolumeScope acquisition settings tied to a parent set of acquisition parameters, which gives the
 * beam type. The constructor builds four quads, enables only the first and makes it the reference.
 * A property change on any quad raises Quads. CopyFrom takes the flags and each quad's enabled
 * state and detector by position. It then points ReferenceQuad at this object's own quad at the
 * index of the other's reference.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The VolumeScope part of a tile set's parameters. A quad that changes raises Quads.
    /// </summary>
    public class VsAcquisitionParameters : BindableBase, IVsAcquisitionParameters
    {
        /// <summary>
        /// BeamType is read from this owner each time it is asked for.
        /// </summary>
        private readonly SemAcquisitionParameters owner;

        public VsAcquisitionParameters(SemAcquisitionParameters owner)
        {
            this.owner = owner;
            // Quads numbered 1 to 4. Only quad 1 is enabled at first.
            Quads = Enumerable.Range(1, 4).Select(index => (IQuadDefinition)new QuadDefinition(index) { Enabled = index == 1 }).ToList();
            foreach (var quad in Quads)
            {
                quad.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(Quads));
            }
            ReferenceQuad = Quads[0];
            AcquireEveryNthCut = 1;
            // Drift correction starts as a new pair.
            LongTermDriftCorrection = new DoublePair();
        }

        public IList<IQuadDefinition> Quads { get; }

        /// <summary>Takes the other tile set's settings: beam mode, custom current, drift correction, cuts and quads.</summary>
        public void CopyFrom(IVsAcquisitionParameters other)
        {
            (UseBeamMode, BeamMode, UseCustomBeamCurrent, DriftCorrected, AcquireEveryNthCut) =
                (other.UseBeamMode, other.BeamMode, other.UseCustomBeamCurrent, other.DriftCorrected, other.AcquireEveryNthCut);
            // Copies by position, so the other must have at least as many quads.
            for (var i = 0; i < Quads.Count; i++)
            {
                (Quads[i].Enabled, Quads[i].Detector) = (other.Quads[i].Enabled, other.Quads[i].Detector);
            }
            // Maps the reference by index, so it points at a quad of this list. If the other's
            // reference is not in its own list, IndexOf gives -1 and the indexer throws.
            ReferenceQuad = Quads[other.Quads.IndexOf(other.ReferenceQuad)];
        }

        public IQuadDefinition ReferenceQuad { get => Get<IQuadDefinition>(); set => Set(value); }

        public BeamType BeamType => owner.BeamType;

        public bool UseCustomBeamCurrent { get => Get<bool>(); set => Set(value); }

        public bool UseBeamMode { get => Get<bool>(); set => Set(value); }

        public BeamMode? BeamMode { get => Get<BeamMode?>(); set => Set(value); }

        public bool DriftCorrected { get => Get<bool>(); set => Set(value); }

        public int AcquireEveryNthCut { get => Get<int>(); set => Set(value); }

        public DoublePair LongTermDriftCorrection { get => Get<DoublePair>(); set => Set(value); }

        public IList<DoublePair> LastCorrections { get; } = new List<DoublePair>();
    }
}
