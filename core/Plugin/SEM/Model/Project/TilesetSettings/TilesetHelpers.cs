using System.Linq;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project.TilesetSettings
{
    public static class TilesetHelpers
    {
        /// <summary>
        /// Takes the frames of a tile from text: one count, or with energy levels in use one count per used level,
        /// separated by commas or semicolons. Each must lie within min and max. The first count becomes the
        /// reference. Text that does not hold that leaves the settings as they were and gives false.
        /// </summary>
        public static bool UpdateNumberOfFramesFromString(string text, ISemMeaSettingsCheckable meaSettings, uint min, uint max)
        {
            var parts = (text ?? string.Empty).Split(',', ';').Select(part => part.Trim()).ToList();
            var counts = parts.Select(part => uint.TryParse(part, out var count) && count >= min && count <= max ? count : 0).ToList();
            if (counts.Contains(0u) || (counts.Count != 1 && counts.Count != meaSettings.NumberOfUsedEnergyLevels))
            {
                return false;
            }
            meaSettings.ReferenceNumberOfFrames = (int)counts[0];
            meaSettings.NumberOfFramesString = string.Join(", ", counts);
            return true;
        }
    }
}
