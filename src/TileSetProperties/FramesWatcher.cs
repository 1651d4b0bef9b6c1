/*
 * Tracks the frame counts of a list of energy levels between calls and reports when a level that
 * had fewer than two frames now has more than one. Each call replaces the stored counts.
 */
using Plugin.SEM.Interfaces;
using System.Linq;
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
    public class FramesWatcher
    {
        public FramesWatcher(IEnumerable<ISemMeaEnergyLevel> energyLevelsInitialValue)
        {
            lastFrames = energyLevelsInitialValue?.Select(e => e.NumberOfFrames).ToList() ?? new List<int>();
        }

        private bool WasAnyFrameLowerThanTwo => lastFrames.Any(e => e < 2);

        public bool AnyFrameCrossedOne(IEnumerable<ISemMeaEnergyLevel> energyLevels)
        {
            var result = false;

            var frames = energyLevels?.Select(e => e.NumberOfFrames).ToList() ?? new List<int>();

            if (!WasAnyFrameLowerThanTwo)
            {
                lastFrames = frames;
                return result;
            }

            for (var i = 0; i < frames.Count; i++)
            {
                if (i > lastFrames.Count - 1)
                {
                    break;
                }

                // Levels are compared by position, and new levels beyond the previous count are
                // ignored. Example: previous [1, 4] and current [2, 4] give true. Previous [3, 4]
                // skips the loop and gives false.
                result |= lastFrames[i] < 2 && frames[i] > 1;
            }

            lastFrames = frames;

            return result;
        }

        private List<int> lastFrames;
    }
}
