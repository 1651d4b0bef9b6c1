// Stand-in for the host's view SDK: a button of a dialog that runs a command.
using System.Windows.Input;

namespace Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons
{
    public class ButtonViewModel
    {
        public ButtonViewModel(ICommand command)
        {
            Command = command;
        }

        public ICommand Command { get; }

        public string Text { get; set; }

        public object ToolTip { get; set; }

        public bool IsCancel { get; set; }

        public bool IsDefault { get; set; }

        public bool IsEnabled { get; set; } = true;
    }
}
