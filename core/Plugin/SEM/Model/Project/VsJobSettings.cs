using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class VsJobSettings : BindableBase, ISemProject
    {
        public int? NumberOfSlicesToPerform { get => Get<int?>(); set => Set(value); }
    }
}
