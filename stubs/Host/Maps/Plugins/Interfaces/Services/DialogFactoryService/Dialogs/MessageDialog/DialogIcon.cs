// Stand-in for the host's dialog SDK: the icon of a message dialog.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public enum DialogIcon
    {
        Information,
        Question,
        Warning,
        Error,
    }
}
