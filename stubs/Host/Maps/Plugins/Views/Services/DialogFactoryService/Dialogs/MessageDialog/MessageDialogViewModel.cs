// Stand-in for the host's view SDK: a dialog around a plug-in's view model, with buttons. ShowDialog hands it to
// the host's dialog service, which records it; Close raises Closing.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Maps.Common.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons;

namespace Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public class MessageDialogViewModel<TContent>
    {
        public MessageDialogViewModel()
        {
            CancelCommand = new MapsCommand(_ => Close());
        }

        public string Title { get; set; }

        public TContent Content { get; set; }

        public bool IsModal { get; set; } = true;

        public ButtonPreset ButtonPreset { get; private set; }

        public ObservableCollection<ButtonViewModel> Buttons { get; } = new ObservableCollection<ButtonViewModel>();

        public ICommand CancelCommand { get; }

        public bool IsOpen { get; private set; }

        public event EventHandler<CancelEventArgs> Closing;

        public void SetButtonPreset(ButtonPreset buttonPreset)
        {
            ButtonPreset = buttonPreset;
        }

        public void ShowDialog()
        {
            IsOpen = true;
            MapsServices.GetService<IDialogService>().ShowCustomContentDialog(Title, this);
        }

        /// <summary>Closes the dialog unless a Closing handler cancels it.</summary>
        public void Close()
        {
            var closing = new CancelEventArgs();
            Closing?.Invoke(this, closing);
            IsOpen = closing.Cancel;
        }
    }
}
