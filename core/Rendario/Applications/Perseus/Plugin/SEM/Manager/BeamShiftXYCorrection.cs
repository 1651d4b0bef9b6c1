using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// A shift of the beam across the image, in meters: X to the image's right, Y up.
    /// </summary>
    public class BeamShiftXYCorrection
    {
        public BeamShiftXYCorrection(double deltaX, double deltaY)
        {
            DeltaX = deltaX;
            DeltaY = deltaY;
        }

        public double DeltaX { get; }

        public double DeltaY { get; }

        /// <summary>The same shift in the stage's axes: the image is turned by the scan rotation, in degrees.</summary>
        public BeamShiftXYCorrection ToStage(double scanRotationDeg)
        {
            var angle = scanRotationDeg * Math.PI / 180;
            return new BeamShiftXYCorrection(DeltaX * Math.Cos(angle) - DeltaY * Math.Sin(angle), DeltaX * Math.Sin(angle) + DeltaY * Math.Cos(angle));
        }
    }
}
