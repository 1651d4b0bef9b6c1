using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class SemMeaEnergyLevelSettingParameters : BindableBase, ISemMeaEnergyLevelSettingParameters
    {
        public double? Gain { get => Get<double?>(); set => Set(value); }

        public double? Offset { get => Get<double?>(); set => Set(value); }

        public double? WorkingDistance { get => Get<double?>(); set => Set(value); }

        public bool IsDefault => Gain == null && Offset == null && WorkingDistance == null;

        public void CopyFrom(ISemMeaEnergyLevelSettingParameters other)
        {
            Gain = other?.Gain;
            Offset = other?.Offset;
            WorkingDistance = other?.WorkingDistance;
        }
    }
}
