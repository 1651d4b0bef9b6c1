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

        DoublePair SourceTilt { get; set; }

        DoublePair LensAlignment { get; set; }

        DoublePair StigmatorCenteringX { get; set; }

        DoublePair StigmatorCenteringY { get; set; }

        DoublePair Stigmator { get; set; }

        /// <summary>The beam shift, in meters, in the image's frame.</summary>
        DoublePair PositionShift { get; set; }

        /// <summary>Whether no value is set.</summary>
        bool IsDefault { get; }

        void CopyFrom(ISemMeaEnergyLevelSettingParameters other);

        /// <summary>Unsets every value.</summary>
        void Clear();

        /// <summary>The optics as the microscope takes them, at the scan rotation in degrees.</summary>
        DataStructures.AbsoluteOpticalSettings CreateOpticalSettingsFromISemMeaEnergyLevelSettingParameters(double scanRotation, bool withWorkingDistance);
    }
}
