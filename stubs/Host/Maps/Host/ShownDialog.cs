// Stand-in for the host program: one dialog that the plug-in asked the host to show.
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace Maps.Host
{
    public class ShownDialog
    {
        public ShownDialog(string title, string text, ButtonPreset? buttons, object content)
        {
            Title = title;
            Text = text;
            Buttons = buttons;
            Content = content;
        }

        public string Title { get; }

        public string Text { get; }

        public ButtonPreset? Buttons { get; }

        public object Content { get; }
    }
}
