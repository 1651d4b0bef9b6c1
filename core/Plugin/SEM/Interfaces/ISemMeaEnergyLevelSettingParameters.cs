using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The optical settings found for an energy level; a value not found is null.
    /// </summary>
    public interface ISemMeaEnergyLevelSettingParameters : INotifyPropertyChanged
    {
        /// <summary>Contrast and brightness, in percent.</summary>
        double? Gain { get; set; }

        double? Offset { get; set; }

        /// <summary>In meters.</summary>
        double? WorkingDistance { get; set; }

        /// <summary>Whether no value is set.</summary>
        bool IsDefault { get; }

        void CopyFrom(ISemMeaEnergyLevelSettingParameters other);
    }
}
