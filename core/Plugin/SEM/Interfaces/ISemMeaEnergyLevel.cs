using System.ComponentModel;
using Rendario.Types;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// One energy level of a multi-energy acquisition: the beam's voltage and current and the frames it takes.
    /// </summary>
    public interface ISemMeaEnergyLevel : ISemMeaEnergyLevelNoExtDep, INotifyPropertyChanged
    {
        Volt BeamHighVoltage { get; set; }

        Ampere BeamCurrent { get; set; }

        int NumberOfFrames { get; set; }

        /// <summary>How deep below the surface the level images.</summary>
        Length Depth { get; set; }
    }
}
