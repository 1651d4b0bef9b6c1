// Stand-in for the host's dialog SDK: the button a message dialog was closed with; RightButton is the right one of two.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public enum Result
    {
        No,
        Yes,
        RightButton,
        Ok,
    }
}
