/*
 * Non-modal dialog model with an Okay button that shows the given autofunction settings content
 * under a fixed title.
 */
using Maps.Plugin.SEM.API.HwModel;
using Maps.Plugin.SEM.API.MAPS.ToBeRelocated;
using Maps.Plugin.SEM.API.Persistance;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Views;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog;
using Perseus.Base.Log;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class AutofunctionsSettingDialogModel : AutofunctionsDialogModel
    {
        public AutofunctionsSettingDialogModel(AutofunctionsSettingViewModel content)
        {
            Content = content;
            // SetWindowTitle from the base class can later replace this title.
            Title = "Advanced Autofunction Configuration";
            IsModal = false;
            SetButtonPreset(ButtonPreset.Okay);
        }
    }
}
