using System.Collections.Generic;
using System.Linq;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Rendario.Types;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The energy levels of a tile set; every level is used. A level that changes raises EnergyLevels and
    /// UsedEnergyLevels.
    /// </summary>
    public class SemMeaSettings : BindableBase, ISemMeaSettingsCheckable
    {
        public SemMeaSettings()
        {
            ReferenceNumberOfFrames = 1;
            NumberOfFramesString = "1";
            UseNumberOfFrames = true;
            IsCustom = true;
            ReferenceEnergyIndex = -1;
        }

        public int ReferenceNumberOfFrames { get => Get<int>(); set => Set(value); }

        public IList<ISemMeaEnergyLevel> EnergyLevels { get; } = new List<ISemMeaEnergyLevel>();

        public int NumberOfEnergyLevels
        {
            get => EnergyLevels.Count;
            set
            {
                if (value == EnergyLevels.Count)
                {
                    return;
                }
                while (EnergyLevels.Count > value)
                {
                    EnergyLevels.RemoveAt(EnergyLevels.Count - 1);
                }
                while (EnergyLevels.Count < value)
                {
                    var level = new SemMeaEnergyLevel();
                    level.PropertyChanged += (sender, e) =>
                    {
                        OnPropertyChanged(nameof(EnergyLevels));
                        OnPropertyChanged(nameof(UsedEnergyLevels));
                    };
                    EnergyLevels.Add(level);
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(EnergyLevels));
                OnPropertyChanged(nameof(NumberOfUsedEnergyLevels));
            }
        }

        public int ReferenceEnergyIndex { get => Get<int>(); set => Set(value); }

        public ISemMeaEnergyLevel ReferenceEnergyLevel => ReferenceEnergyIndex >= 0 && ReferenceEnergyIndex < EnergyLevels.Count ? EnergyLevels[ReferenceEnergyIndex] : null;

        public IEnumerable<ISemMeaEnergyLevel> UsedEnergyLevels => EnergyLevels;

        public int NumberOfUsedEnergyLevels => UsedEnergyLevels.Count();

        public bool IsCustom { get => Get<bool>(); private set => Set(value); }

        public bool SomeOpticalSettingHasValues()
        {
            return EnergyLevels.Any(level => !level.SemMeaEnergyLevelOptics.IsDefault);
        }

        public void PropagateBeamCurrentToEnergyStack(double beamCurrent)
        {
            foreach (var level in EnergyLevels)
            {
                level.BeamCurrent = new Ampere(beamCurrent, AmpereUnit.Ampere);
            }
        }

        public string NumberOfFramesString { get => Get<string>(); set => Set(value); }

        public double OpticalSpacing { get => Get<double>(); set => Set(value); }

        public bool UseNumberOfFrames { get => Get<bool>(); set => Set(value); }
    }
}
