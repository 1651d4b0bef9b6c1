using System;
using System.Collections.Generic;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The microtome that cuts the block face between acquisitions.
    /// </summary>
    public interface ISemSlicer
    {
        bool IsSlicerReadyForSBFI(out string reason);

        event EventHandler<bool> ReadyForSBFIChanged;

        /// <summary>The velocities that the knife cuts at, in meters a second.</summary>
        IEnumerable<double> GetCuttingVelocities();

        /// <summary>Raises the block by the thickness, in meters, and cuts it at the velocity; gives the feed's new position.</summary>
        double Cut(double sliceThickness, double cuttingVelocity);
    }
}
