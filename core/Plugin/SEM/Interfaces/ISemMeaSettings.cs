using System.Collections.Generic;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The energy levels of a tile set: how many there are and which are used.
    /// </summary>
    public interface ISemMeaSettings
    {
        int NumberOfEnergyLevels { get; set; }

        IEnumerable<ISemMeaEnergyLevel> UsedEnergyLevels { get; }
    }
}
