using System.Collections.Generic;
using System.Linq;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// The energy levels of a tile set as a job applies them, with their optical corrections.
    /// </summary>
    public class EnergySettings
    {
        public List<AbsoluteOpticalSettings> Corrections { get; } = new List<AbsoluteOpticalSettings>();

        public List<ISemMeaEnergyLevel> EnergyLevels { get; } = new List<ISemMeaEnergyLevel>();

        /// <summary>The reference level's index in EnergyLevels.</summary>
        public int ReferenceEnergyIndex { get; private set; }

        /// <summary>Takes each level's optics, at the scan rotation in degrees; with onlyFound, the levels with some.</summary>
        public void ExtractCorrectionsFromMeaSettings(double scanRotation, IEnumerable<ISemMeaEnergyLevel> energyLevels, bool onlyFound)
        {
            Corrections.Clear();
            foreach (var level in energyLevels.Where(level => !onlyFound || !level.SemMeaEnergyLevelOptics.IsDefault))
            {
                Corrections.Add(level.SemMeaEnergyLevelOptics.CreateOpticalSettingsFromISemMeaEnergyLevelSettingParameters(scanRotation, true));
            }
        }

        /// <summary>Takes the used levels, with the corrections of all (or only those found), and the reference among them.</summary>
        public void FromMeaEnergyLevel(ISemMeaSettingsCheckable meaSettings, double scanRotation, bool onlyFound)
        {
            EnergyLevels.Clear();
            EnergyLevels.AddRange(meaSettings.UsedEnergyLevels);
            ReferenceEnergyIndex = System.Math.Max(0, EnergyLevels.IndexOf(meaSettings.ReferenceEnergyLevel));
            ExtractCorrectionsFromMeaSettings(scanRotation, EnergyLevels, onlyFound);
        }
    }
}
