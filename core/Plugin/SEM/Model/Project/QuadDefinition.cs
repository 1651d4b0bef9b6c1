/*
 * One quad of a VolumeScope acquisition: its index, fixed at construction, and whether it is
 * enabled and with which detector.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Rendario.Applications.SAL;

namespace Plugin.SEM.Model.Project
{
    public class QuadDefinition : BindableBase, IQuadDefinition
    {
        public QuadDefinition(int quadIndex)
        {
            QuadIndex = quadIndex;
        }

        public int QuadIndex { get; }

        public bool Enabled { get => Get<bool>(); set => Set(value); }

        public Detector Detector { get => Get<Detector>(); set => Set(value); }
    }
}
