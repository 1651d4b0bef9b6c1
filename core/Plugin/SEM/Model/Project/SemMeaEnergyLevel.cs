using System.Collections.Generic;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Types;

namespace Plugin.SEM.Model.Project
{
    public class SemMeaEnergyLevel : BindableBase, ISemMeaEnergyLevel
    {
        /// <summary>A level starts at 100 pA, until a custom current, a column preset or the microscope gives it its own.</summary>
        public SemMeaEnergyLevel()
        {
            BeamCurrent = new Ampere(100e-12, AmpereUnit.Ampere);
            NumberOfFrames = 1;
        }

        public Volt BeamHighVoltage { get => Get<Volt>(); set => Set(value); }

        public Ampere BeamCurrent { get => Get<Ampere>(); set => Set(value); }

        public int NumberOfFrames { get => Get<int>(); set => Set(value); }

        public Length Depth { get => Get<Length>(); set => Set(value); }

        public ISemMeaEnergyLevelSettingParameters SemMeaEnergyLevelOptics { get; } = new SemMeaEnergyLevelSettingParameters();

        public Dictionary<AutoFunctionInfo, AutofunctionResult> SemMeaAligningResults { get; } = new Dictionary<AutoFunctionInfo, AutofunctionResult>();

        /// <summary>Tells those who follow the level, such as the rows of the energy list, that it was aligned anew.</summary>
        public void NotifyAligned()
        {
            OnPropertyChanged(nameof(SemMeaAligningResults));
        }

        public override string ToString()
        {
            return $"{BeamHighVoltage?.RawValue} V";
        }
    }
}
