// Replacement for the maker's autofunction library: the settings of one autofunction, as the library makes them
// for its type.
using AutoFunctionLibrarySem.Infrastructure.Structures;
using AutoFunctionLibrarySem.Interfaces.Settings;
using AutoFunctionLibrarySem.Interfaces.Structures;
using AutoFunctionLibrarySem.Interfaces.Types;
using Rendario.Common.Metadata;

namespace AutoFunctionLibrarySem.Settings
{
    public class AutofunctionSettings : ISettings, IAutofunctionSettings, IAutofunctionMainSettings, IScanningAutofunctionSettings, IReducedAreaSettings
    {
        protected AutofunctionSettings(AutoFunctionType type)
        {
            Type = type;
        }

        public static AutofunctionSettings Create(AutoFunctionType type)
        {
            switch (type)
            {
                case AutoFunctionType.WorkingDistance:
                    return new AutoFocusSettings();
                case AutoFunctionType.ContrastBrightness:
                    return new AutoContrastBrightnessSettings();
                case AutoFunctionType.PositionAlignment:
                    return new PositionAlignmentSettings();
                default:
                    return new AutofunctionSettings(type);
            }
        }

        public AutoFunctionType Type { get; }

        public int Width => Resolution.Width;

        public int Height => Resolution.Height;

        public ImageResolution Resolution { get; set; } = new ImageResolution(768, 512);

        public int HVSetStabilizationTimeMS { get; set; } = 1000;

        public int WDSetStabilizationTimeMS { get; set; } = 200;

        public BeamType BeamType { get; set; } = BeamType.Electron;

        /// <summary>In seconds.</summary>
        public double DwellTime { get; set; } = 1e-6;

        /// <summary>In meters.</summary>
        public double HFW { get; set; } = 20e-6;

        public int LineIntegration { get; set; } = 1;

        public int NumberOfFrames { get; set; } = 1;

        public int ScanInterlacing { get; set; } = 1;

        /// <summary>In amperes.</summary>
        public double BeamCurrent { get; set; } = 100e-12;

        /// <summary>In meters.</summary>
        public double WDStep { get; set; } = 1e-6;

        public bool IsUsed { get; set; }

        public IReducedAreaLocation Location { get; set; } = new ReducedAreaLocation(1, 1);

        public void CopyFrom(ISettings other)
        {
            if (other is AutofunctionSettings settings)
            {
                Resolution = settings.Resolution;
                HVSetStabilizationTimeMS = settings.HVSetStabilizationTimeMS;
                WDSetStabilizationTimeMS = settings.WDSetStabilizationTimeMS;
                BeamType = settings.BeamType;
                DwellTime = settings.DwellTime;
                HFW = settings.HFW;
                LineIntegration = settings.LineIntegration;
                NumberOfFrames = settings.NumberOfFrames;
                ScanInterlacing = settings.ScanInterlacing;
                BeamCurrent = settings.BeamCurrent;
                WDStep = settings.WDStep;
                IsUsed = settings.IsUsed;
                Location = settings.Location;
            }
        }

        private class AutoFocusSettings : AutofunctionSettings, IAutoFocusSettings
        {
            public AutoFocusSettings() : base(AutoFunctionType.WorkingDistance)
            {
            }
        }

        private class AutoContrastBrightnessSettings : AutofunctionSettings, IAutoContrastBrightnessSettings
        {
            public AutoContrastBrightnessSettings() : base(AutoFunctionType.ContrastBrightness)
            {
            }
        }

        private class PositionAlignmentSettings : AutofunctionSettings, IPositionAlignmentSettings
        {
            public PositionAlignmentSettings() : base(AutoFunctionType.PositionAlignment)
            {
            }
        }
    }
}
