/*
 * Holds one energy level's optical overrides as optional values, where null means no override, and
 * turns them into the absolute optical settings that are sent for that level. IsDefault is true
 * only while all nine values are null. CopyFrom takes every value from another set, and Clear uses
 * it to set them all to null. CreateOpticalSettingsFromISemMeaEnergyLevelSettingParameters passes
 * Gain on as contrast and Offset as brightness. It keeps the working distance only when asked to,
 * and turns the position shift by the scan rotation.
 */
using System;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;

namespace Plugin.SEM.Model.Project
{
    public class SemMeaEnergyLevelSettingParameters : BindableBase, ISemMeaEnergyLevelSettingParameters
    {
        public double? Gain { get => Get<double?>(); set => Set(value); }

        public double? Offset { get => Get<double?>(); set => Set(value); }

        public double? WorkingDistance { get => Get<double?>(); set => Set(value); }

        public DoublePair SourceTilt { get => Get<DoublePair>(); set => Set(value); }

        public DoublePair LensAlignment { get => Get<DoublePair>(); set => Set(value); }

        public DoublePair StigmatorCenteringX { get => Get<DoublePair>(); set => Set(value); }

        public DoublePair StigmatorCenteringY { get => Get<DoublePair>(); set => Set(value); }

        public DoublePair Stigmator { get => Get<DoublePair>(); set => Set(value); }

        public DoublePair PositionShift { get => Get<DoublePair>(); set => Set(value); }

        /// <summary>
        /// A set that has even one value, such as only a Stigmator pair, is not default.
        /// </summary>
        public bool IsDefault => Gain == null && Offset == null && WorkingDistance == null && SourceTilt == null && LensAlignment == null
            && StigmatorCenteringX == null && StigmatorCenteringY == null && Stigmator == null && PositionShift == null;

        /// <summary>The position shift is kept in the image's frame; the microscope takes it turned by the scan rotation.</summary>
        public AbsoluteOpticalSettings CreateOpticalSettingsFromISemMeaEnergyLevelSettingParameters(double scanRotation, bool withWorkingDistance)
        {
            // Degrees to radians; for example, a scan rotation of 90 gives π/2.
            var angle = scanRotation * Math.PI / 180;
            // With a scan rotation of 90, a shift of (1, 0) becomes about (0, 1), and (0, 1)
            // becomes about (-1, 0). A null shift stays null, and the other pairs are passed on
            // unturned.
            return new AbsoluteOpticalSettings
            {
                Contrast = Gain,
                Brightness = Offset,
                WorkingDistance = withWorkingDistance ? WorkingDistance : null,
                SourceTilt = SourceTilt,
                LensAlignment = LensAlignment,
                StigmatorCenteringX = StigmatorCenteringX,
                StigmatorCenteringY = StigmatorCenteringY,
                Stigmator = Stigmator,
                PositionShift = PositionShift == null ? null : new DoublePair
                {
                    X = PositionShift.X * Math.Cos(angle) - PositionShift.Y * Math.Sin(angle),
                    Y = PositionShift.X * Math.Sin(angle) + PositionShift.Y * Math.Cos(angle),
                },
            };
        }

        /// <summary>
        /// A null source sets all nine values to null through the null-conditional reads.
        /// </summary>
        public void CopyFrom(ISemMeaEnergyLevelSettingParameters other)
        {
            Gain = other?.Gain;
            Offset = other?.Offset;
            WorkingDistance = other?.WorkingDistance;
            SourceTilt = other?.SourceTilt;
            LensAlignment = other?.LensAlignment;
            StigmatorCenteringX = other?.StigmatorCenteringX;
            StigmatorCenteringY = other?.StigmatorCenteringY;
            Stigmator = other?.Stigmator;
            PositionShift = other?.PositionShift;
        }

        public void Clear()
        {
            // Afterwards IsDefault is true.
            CopyFrom(null);
        }
    }
}
