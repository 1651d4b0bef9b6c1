// Stand-in for the host's dialog SDK: a progress dialog; cancelling it cancels its token.
using System.Threading;

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog
{
    public interface IProgressDialogViewModel<out T>
    {
        bool IsCancelVisible { set; }

        CancellationToken CancellationToken { get; }

        T Content { get; }

        bool IsClosing { get; }

        /// <summary>Shows the dialog and returns at once.</summary>
        void ShowDialog();

        void Close();
    }
}
