using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class SemMeaSettings : BindableBase, ISemMeaSettingsCheckable
    {
        public SemMeaSettings()
        {
            ReferenceNumberOfFrames = 1;
            NumberOfFramesString = "1";
            UseNumberOfFrames = true;
        }

        public int ReferenceNumberOfFrames { get => Get<int>(); set => Set(value); }

        public int NumberOfUsedEnergyLevels { get => Get<int>(); set => Set(value); }

        public string NumberOfFramesString { get => Get<string>(); set => Set(value); }

        public bool UseNumberOfFrames { get => Get<bool>(); set => Set(value); }
    }
}
