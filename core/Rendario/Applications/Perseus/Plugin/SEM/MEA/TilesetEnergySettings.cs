using System.Collections.Generic;
using System.Linq;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// The optical corrections of a tile set's energy levels, as a job applies them.
    /// </summary>
    public class TilesetEnergySettings
    {
        public List<AbsoluteOpticalSettings> Corrections { get; } = new List<AbsoluteOpticalSettings>();

        /// <summary>Takes each level's optics, at the scan rotation in degrees; with onlyFound, the levels with some.</summary>
        public void ExtractCorrectionsFromMeaSettings(double scanRotation, IEnumerable<ISemMeaEnergyLevel> energyLevels, bool onlyFound)
        {
            Corrections.Clear();
            foreach (var level in energyLevels.Where(level => !onlyFound || !level.SemMeaEnergyLevelOptics.IsDefault))
            {
                Corrections.Add(level.SemMeaEnergyLevelOptics.CreateOpticalSettingsFromISemMeaEnergyLevelSettingParameters(scanRotation, true));
            }
        }
    }
}
