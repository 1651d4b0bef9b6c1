// Stand-in for the host's dialog SDK: creates the host's dialogs.
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService
{
    public interface IDialogFactoryService
    {
        IProgressDialogViewModel<IProgressContentViewModel> CreateProgressDialog(string title, string message);

        IMessageBoxDialogViewModel CreateSimpleMessageBoxDialog(string title, string message, ButtonPreset buttons, DialogIcon icon);
    }
}
