// Stand-in for the host's dialog SDK: the buttons a message dialog offers.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public enum ButtonPreset
    {
        Ok,
        YesNo,
    }
}
