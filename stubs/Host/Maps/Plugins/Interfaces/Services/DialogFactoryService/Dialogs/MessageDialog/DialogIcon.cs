// Stand-in for the host's dialog SDK: the icon of a message dialog.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public enum DialogIcon
    {
        // The other spellings come first, so that each icon's name stays the plain one.
        ShowInformationIcon = 0,
        ShowExclamationIcon = 2,
        Information = 0,
        Question = 1,
        Warning = 2,
        Error = 3,
    }
}
