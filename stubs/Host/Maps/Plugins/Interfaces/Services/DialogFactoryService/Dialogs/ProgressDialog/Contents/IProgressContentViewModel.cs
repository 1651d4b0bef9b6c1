// Stand-in for the host's dialog SDK: the content of a progress dialog.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents
{
    public interface IProgressContentViewModel
    {
        /// <summary>In percent.</summary>
        void UpdateProgress(double progress);
    }
}
