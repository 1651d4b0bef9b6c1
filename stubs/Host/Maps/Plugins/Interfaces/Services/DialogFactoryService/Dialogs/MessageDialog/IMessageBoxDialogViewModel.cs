// Stand-in for the host's dialog SDK: a message box made by the dialog factory, with its "don't show again" box.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public interface IMessageBoxDialogViewModel
    {
        bool IsNotAgainVisible { get; set; }

        bool IsNotAgainChecked { get; }

        Result ShowDialog();
    }
}
