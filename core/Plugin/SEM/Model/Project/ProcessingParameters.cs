using Plugin.SEM.Datastructures;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class ProcessingParameters : BindableBase, IProcessingParameters
    {
        public bool ProcessAfterAcquisition { get => Get<bool>(); set => Set(value); }

        public ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo> PlaneInfos { get; } = new ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo>();
    }
}
