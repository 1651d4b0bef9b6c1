using System.Collections.Generic;
using System.Linq;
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
    }
}
