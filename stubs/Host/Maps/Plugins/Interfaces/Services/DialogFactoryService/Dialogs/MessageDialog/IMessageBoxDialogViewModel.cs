// Stand-in for the host's dialog SDK: a message box made by the dialog factory.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public interface IMessageBoxDialogViewModel
    {
        Result ShowDialog();
    }
}
