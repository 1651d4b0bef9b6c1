// Stand-in for the host program: a message box that shows as a message dialog of the dialog service.
using System;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace Maps.Host
{
    public class MessageBox : IMessageBoxDialogViewModel
    {
        private readonly Func<Result> show;
        private readonly Func<bool> tickNotAgain;

        public MessageBox(Func<Result> show, Func<bool> tickNotAgain)
        {
            this.show = show;
            this.tickNotAgain = tickNotAgain;
        }

        public bool IsNotAgainVisible { get; set; }

        public bool IsNotAgainChecked { get; private set; }

        public Result ShowDialog()
        {
            var result = show();
            IsNotAgainChecked = IsNotAgainVisible && tickNotAgain();
            return result;
        }
    }
}
