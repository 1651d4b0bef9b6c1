// Stand-in for the host program: a progress dialog that is open between ShowDialog and Close; Cancel is the
// user's cancel button.
using System.Threading;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Host
{
    public class ProgressDialog : IProgressDialogViewModel<IProgressContentViewModel>, IProgressContentViewModel
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public bool IsCancelVisible { get; set; } = true;

        public bool IsOpen { get; private set; }

        public bool IsClosing => !IsOpen;

        public double Progress { get; private set; }

        public CancellationToken CancellationToken => cancellation.Token;

        public IProgressContentViewModel Content => this;

        public void ShowDialog()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Cancel()
        {
            cancellation.Cancel();
        }

        public void UpdateProgress(double progress)
        {
            Progress = progress;
        }
    }
}
