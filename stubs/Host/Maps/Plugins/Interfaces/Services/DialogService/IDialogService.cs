// Stand-in for the host's dialog SDK: shows message dialogs and dialogs around a plug-in's view model.
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace Maps.Plugins.Interfaces.Services.DialogService
{
    public interface IDialogService
    {
        void ShowCustomContentDialog<TViewModel>(string title, TViewModel viewModel);

        Result ShowMessage(string caption, string message, ButtonPreset buttons = ButtonPreset.Ok, DialogIcon icon = DialogIcon.Information);

        IWaitingDialog ShowWaitingDialog(string message, string title);

        Result ShowMessage(string titleKey, ButtonPreset buttons, DialogIcon icon, string messageKey, params object[] args);
    }
}
