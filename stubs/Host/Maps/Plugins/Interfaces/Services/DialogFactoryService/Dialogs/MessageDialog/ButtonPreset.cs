// Stand-in for the host's dialog SDK: the buttons a message dialog offers; plug-ins spell some of them in more ways.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public enum ButtonPreset
    {
        Ok,
        OK = Ok,
        YesNo,
        CancelYes,
        OkCancel,
        Okay = Ok,
        Ok_Cancel = OkCancel,
    }
}
