// Stand-in for the host program: a progress dialog that is open between ShowDialog and Close.
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Host
{
    public class ProgressDialog : IProgressDialogViewModel<IProgressContentViewModel>
    {
        public bool IsCancelVisible { get; set; } = true;

        public bool IsOpen { get; private set; }

        public void ShowDialog()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }
}
