/*
 * Holds the settings for ending a tile set early: whether to stop after MaximumRunTime, and
 * whether to make a rectangular tile set.
 */
using System;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class EarlyTerminationParameters : BindableBase, IEarlyTerminationParameters
    {
        public bool TerminateBasedOnTime { get => Get<bool>(); set => Set(value); }

        public TimeSpan MaximumRunTime { get => Get<TimeSpan>(); set => Set(value); }

        public bool MakeRectangularTileSet { get => Get<bool>(); set => Set(value); }
    }
}
