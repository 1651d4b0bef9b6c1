/*
 * Gathers property names as string constants, so listeners can compare PropertyChanged names with
 * a constant rather than a spelled-out string. Each nameof in a nested class names the constant
 * being declared, so each value is the same text as its field, such as "Rows" for Rows.
 */
namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The names under which the model raises its changes, grouped by the type that holds the property.
    /// </summary>
    public static class ModelConstants
    {
        public static class SemAcquisitionParameters
        {
            /// <summary>
            /// SemAcquisitionParameters raises a change inside its VolumeScope parameters as this
            /// name, a dot and the inner name, such as "VsAcquisitionParameters.BeamMode", so a
            /// listener matches these changes by their prefix.
            /// </summary>
            public const string VsAcquisitionParameterPropertyName = "VsAcquisitionParameters";
            public const string MeaSettingsPropertyName = "MeaSettings";
        }

        public static class ISemAcquisitionParameters
        {
            public const string DwellTime = nameof(DwellTime), TileHfw = nameof(TileHfw), TilePixelWidth = nameof(TilePixelWidth);
        }

        public static class IQuadDefinition
        {
            public const string Quads = nameof(Quads);
        }

        public static class ISemMeaSettingsCheckable
        {
            public const string NumberOfEnergyLevels = nameof(NumberOfEnergyLevels), UsedEnergyPositions = nameof(UsedEnergyPositions);
        }

        public static class ISemMeaSettings
        {
            public const string UseNumberOfFrames = nameof(UseNumberOfFrames);
        }

        public static class ISemMeaEnergyLevel
        {
            public const string BeamCurrent = nameof(BeamCurrent);
        }

        public static class TileLayer
        {
            public const string Rows = nameof(Rows), Columns = nameof(Columns);
        }
    }
}
