// Stand-in for the host program: a message box that shows as a message dialog of the dialog service.
using System;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace Maps.Host
{
    public class MessageBox : IMessageBoxDialogViewModel
    {
        private readonly Func<Result> show;

        public MessageBox(Func<Result> show)
        {
            this.show = show;
        }

        public Result ShowDialog()
        {
            return show();
        }
    }
}
