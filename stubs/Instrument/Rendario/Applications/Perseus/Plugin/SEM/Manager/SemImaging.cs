// Stand-in for the microscope's user interface: four displays, each showing a beam's or the nav-cam's image,
// generated from the microscope's current state.
using System;
using Maps.Common.Extensions;
using Plugin.SEM.Interfaces;
using Rendario.Common.Metadata;
using Rendario.Imaging;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Applications.SAL;
using System.Collections.Generic;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Simulates four displays, numbered 1 to 4, each set to a beam, the nav-cam or nothing.
    /// CopyImageFromXTUI computes a grayscale stripe image from the microscope's stage position,
    /// field width and resolution rather than acquiring one, and gives null when the display shows
    /// another source. The nav-cam can only be put on a display while the microscope is connected
    /// and ChamberVented is set. Detector lists come from a fixed table per beam.
    /// </summary>
    public class SemImaging : ISemImaging
    {
        private const double NavCamFieldOfView = 0.05;

        /// <summary>The sample shows diagonal stripes of this period, so an image shows where and how wide it looks.</summary>
        private const double StripePeriod = 20e-6;

        private readonly SemMicroscopeManager microscope;
        private readonly BeamType?[] displays = { BeamType.Electron, BeamType.Electron, BeamType.Ion, null };

        public SemImaging(SemMicroscopeManager microscope)
        {
            this.microscope = microscope;
        }

        public bool ChamberVented { get; set; }

        /// <summary>The longest line that may be interlaced, in seconds.</summary>
        private const double LongestInterlacedLine = 0.1;

        private readonly Dictionary<BeamType, Detector[]> detectors = new Dictionary<BeamType, Detector[]>
        {
            { BeamType.Electron, new[] { new Detector(DetectorType.ETD, "ETD"), new Detector(DetectorType.TLD, "TLD"), new Detector(DetectorType.HDBSDZero, "vCD") } },
            { BeamType.Ion, new[] { new Detector(DetectorType.ICE, "ICE"), new Detector(DetectorType.ETD, "ETD") } },
        };

        /// <summary>The detector of each display: 1 to 4.</summary>
        public Detector[] DisplayDetectors { get; } = { new Detector(DetectorType.ETD, "ETD"), new Detector(DetectorType.TLD, "TLD"), new Detector(DetectorType.ICE, "ICE"), null };

        public IEnumerable<Detector> GetAvailableDetectors(BeamType beamType, JobType jobType, int quadIndex)
        {
            return detectors.TryGetValue(beamType, out var available) ? available : new Detector[0];
        }

        public Detector GetDetectorSettings(BeamType beamType, int quadIndex)
        {
            return displays[quadIndex - 1] == beamType ? DisplayDetectors[quadIndex - 1] : null;
        }

        public bool CanApplyScanInterlacing(Pair<int> size, double dwellTime)
        {
            return size.X * dwellTime <= LongestInterlacedLine;
        }

        /// <summary>What display 1 to 4 shows: a beam's live image, the nav-cam's photo, or nothing.</summary>
        public void SetDisplay(int display, BeamType? content)
        {
            displays[display - 1] = content;
        }

        public AdornedImage CopyImageFromXTUI(BeamType beamType, int display)
        {
            if (!microscope.IsConnected)
            {
                throw new InvalidOperationException("The microscope is not connected.");
            }
            var content = displays[display - 1];
            if (content != beamType)
            {
                return null;
            }
            var navCam = beamType == BeamType.NavCam;
            var resolution = navCam ? new Rendario.Applications.SAL.ScanResolution(640, 480) : microscope.GetScanResolution(beamType);
            var hfw = navCam ? NavCamFieldOfView : microscope.GetHfw(beamType).Meters;
            var stage = microscope.CurrentStagePosition;
            var pixelSize = hfw / resolution.Width;
            var pixels = new byte[resolution.Width * resolution.Height];
            for (var i = 0; i < pixels.Length; i++)
            {
                // With the stage at the origin and 100 µm over 768 pixels, column 10 of row 0
                // gives 10 × 130 nm / 20 µm ≈ 0.065, so that pixel's value is 16.
                var stripes = (stage.X.Value.Meters + stage.Y.Value.Meters + (i % resolution.Width + i / resolution.Width) * pixelSize) / StripePeriod;
                pixels[i] = (byte)((stripes - Math.Floor(stripes)) * 255);
            }
            var metadata = new ImageMetadata
            {
                StageSettings = new StageSettings
                {
                    StagePosition = new StagePosition
                    {
                        X = stage.X.Value.ToRendarioType(),
                        Y = stage.Y.Value.ToRendarioType(),
                        Z = stage.Z.Value.ToRendarioType(),
                        Rotation = new Angle(stage.R?.Degrees ?? 0, AngleUnit.Degrees),
                    },
                },
                ScanSettings = new ScanSettings { ScanRotation = navCam ? null : new Angle(microscope.ScanRotationAngle.Degrees, AngleUnit.Degrees) },
                Optics = new OpticsSettings
                {
                    AccelerationVoltage = navCam ? null : microscope.GetBeamHighVoltage(beamType),
                    FullScanFieldOfView = new PointLength(new Length(hfw, LinearUnit.Meters), new Length(hfw * resolution.Height / resolution.Width, LinearUnit.Meters)),
                },
            };
            return new AdornedImage(resolution.Width, resolution.Height, pixels, metadata);
        }

        /// <summary>The beams whose live scan runs.</summary>
        public HashSet<BeamType> Acquiring { get; } = new HashSet<BeamType>();

        public bool StopAcquiring(BeamType beamType)
        {
            return Acquiring.Remove(beamType);
        }

        public void StartAcquiring(BeamType beamType)
        {
            Acquiring.Add(beamType);
        }

        /// <summary>The nav-cam photographs the sample only while the chamber is open.</summary>
        public bool ProperStateForNavCam()
        {
            return microscope.IsConnected && ChamberVented;
        }

        public void GrabNavCamImage(int display)
        {
            if (!ProperStateForNavCam())
            {
                throw new InvalidOperationException("The nav-cam cannot take an image now.");
            }
            SetDisplay(display, BeamType.NavCam);
        }
    }
}
