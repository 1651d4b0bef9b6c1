/*
 * Dialog model for autofunction settings content that builds its title from a fixed caption plus a
 * tile layer name, shortening long names to fit a length budget.
 */
using Maps.Plugin.SEM.API.HwModel;
using Maps.Plugin.SEM.API.MAPS.ToBeRelocated;
using Maps.Plugin.SEM.API.Persistance;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Views;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog;
using Perseus.Base.Log;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class AutofunctionsDialogModel : MessageDialogViewModel<AutofunctionsSettingViewModel>
    {
        /// <summary>
        /// The aligning caption gets a 35-character budget and the advanced caption 85.
        /// </summary>
        public void SetWindowTitle(bool isAligning, string tileLayerName)
        {
            if (isAligning)
            {
                Title = GenerateWindowName("Autofunction for Aligning", tileLayerName, 35);
            }
            else
            {
                Title = GenerateWindowName("Advanced Autofunction Settings", tileLayerName, 85);
            }
        }

        protected string GenerateWindowName(string title, string displayName, int maxLength)
        {
            title = title ?? string.Empty;
            displayName = displayName ?? string.Empty;

            // The budget covers only the caption and the name; " (", "..." and ")" come on top.
            // Example: "Autofunction for Aligning" is 25 characters, so with 35 the limit is 10,
            // and a 16-character name keeps its first 10 characters followed by "...". Names of
            // four or fewer characters are never cut.
            var displayNameLengthLimit = maxLength - title.Length;
            // Assures a minimal chacter display number
            if (displayName.Length > displayNameLengthLimit && displayName.Length > 4)
            {
                displayName = displayName.Length <= displayNameLengthLimit ? displayName : displayName.Substring(0, displayNameLengthLimit) + "...";
            }

            return title + " (" + displayName + ")";
        }
    }

}
