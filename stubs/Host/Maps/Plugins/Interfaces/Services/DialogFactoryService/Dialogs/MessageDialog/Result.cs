// Stand-in for the host's dialog SDK: the button a message dialog was closed with.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public enum Result
    {
        No,
        Yes,
    }
}
