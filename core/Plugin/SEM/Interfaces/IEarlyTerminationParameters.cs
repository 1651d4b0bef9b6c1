using System;
using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// When an XT acquisition stops before all its tiles are taken.
    /// </summary>
    public interface IEarlyTerminationParameters : INotifyPropertyChanged
    {
        bool TerminateBasedOnTime { get; set; }

        TimeSpan MaximumRunTime { get; set; }

        /// <summary>Whether what is acquired when it stops is trimmed to a rectangle of whole rows and columns.</summary>
        bool MakeRectangularTileSet { get; set; }
    }
}
