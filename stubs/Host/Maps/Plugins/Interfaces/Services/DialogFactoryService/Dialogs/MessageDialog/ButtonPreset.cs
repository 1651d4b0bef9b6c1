// Stand-in for the host's dialog SDK: the buttons a message dialog offers; plug-ins spell Ok two ways.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public enum ButtonPreset
    {
        Ok,
        OK = Ok,
        YesNo,
        CancelYes,
        OkCancel,
    }
}
