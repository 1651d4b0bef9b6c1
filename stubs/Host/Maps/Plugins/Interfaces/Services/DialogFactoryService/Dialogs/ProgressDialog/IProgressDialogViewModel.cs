// Stand-in for the host's dialog SDK: a progress dialog.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog
{
    public interface IProgressDialogViewModel<out T>
    {
        bool IsCancelVisible { set; }

        void ShowDialog();

        void Close();
    }
}
