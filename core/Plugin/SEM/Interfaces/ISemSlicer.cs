using System;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The microtome that cuts the block face between acquisitions.
    /// </summary>
    public interface ISemSlicer
    {
        bool IsSlicerReadyForSBFI(out string reason);

        event EventHandler<bool> ReadyForSBFIChanged;
    }
}
