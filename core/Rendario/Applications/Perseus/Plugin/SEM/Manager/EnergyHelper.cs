using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public static class EnergyHelper
    {
        /// <summary>The depths, in nm, that the tile set's used energy levels image below the surface.</summary>
        public static IEnumerable<double> CreateOpticalSlicesList(SemAcquisitionParameters parameters)
        {
            return parameters?.MeaSettings.UsedEnergyLevels.Where(level => level.Depth != null)
                .Select(level => level.Depth.GetValue(LinearUnit.Nanometers)).ToList() ?? new List<double>();
        }

        /// <summary>
        /// Keeps the reference on a used level: the current one while it is used, else the used level at the
        /// template's reference voltage, else the first used level; -1 when none is used.
        /// </summary>
        public static void SetReferenceEnergyIndex(ITileSetTemplate template, ISemMeaSettingsCheckable settings)
        {
            var used = Enumerable.Range(0, settings.NumberOfEnergyLevels).Where(i => settings.UsedEnergyPositions[i]).ToList();
            if (used.Contains(settings.ReferenceEnergyIndex))
            {
                return;
            }
            var templateVoltage = (template?.PluginParametersObject as ISemAcquisitionParameters)?.MeaSettings.ReferenceEnergyLevel?.BeamHighVoltage;
            var matching = used.Where(i => templateVoltage != null && settings.EnergyLevels[i].BeamHighVoltage == templateVoltage);
            settings.ReferenceEnergyIndex = matching.Concat(used).DefaultIfEmpty(-1).First();
        }
    }
}
