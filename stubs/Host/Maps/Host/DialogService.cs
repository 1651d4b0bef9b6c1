// Stand-in for the host program: records each dialog asked for and answers with what the caller queued.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogService;

namespace Maps.Host
{
    public class DialogService : IDialogService, IDialogFactoryService
    {
        private readonly List<ShownDialog> shown = new List<ShownDialog>();

        /// <summary>The dialogs shown so far, as they stand now; the plug-in may show more from other threads.</summary>
        public IReadOnlyList<ShownDialog> Shown
        {
            get
            {
                lock (shown)
                {
                    return shown.ToArray();
                }
            }
        }

        private void Record(ShownDialog dialog)
        {
            lock (shown)
            {
                shown.Add(dialog);
            }
        }

        public Queue<Result> Answers { get; } = new Queue<Result>();

        /// <summary>Receives the view model of each custom-content dialog, as the user would see it.</summary>
        public Action<object> CustomContent { get; set; }

        /// <summary>Whether the user ticks "don't show again" where a message box offers it.</summary>
        public bool TickNotAgain { get; set; }

        public void ShowCustomContentDialog<TViewModel>(string title, TViewModel viewModel)
        {
            Record(new ShownDialog(title, null, null, viewModel));
            CustomContent?.Invoke(viewModel);
        }

        public Result ShowMessage(string caption, string message, ButtonPreset buttons = ButtonPreset.Ok, DialogIcon icon = DialogIcon.Information)
        {
            Record(new ShownDialog(caption, message, buttons, null));
            return Answers.Count > 0 ? Answers.Dequeue() : Result.No;
        }

        public Result ShowMessage(string titleKey, ButtonPreset buttons, DialogIcon icon, string messageKey, params object[] args)
        {
            return ShowMessage(titleKey, messageKey + " " + string.Join(", ", args), buttons, icon);
        }

        public IMessageBoxDialogViewModel CreateSimpleMessageBoxDialog(string title, string message, ButtonPreset buttons, DialogIcon icon)
        {
            return new MessageBox(() => ShowMessage(title, message, buttons, icon), () => TickNotAgain);
        }

        public IWaitingDialog ShowWaitingDialog(string message, string title)
        {
            var dialog = new WaitingDialog();
            Record(new ShownDialog(title, message, null, dialog));
            return dialog;
        }

        public IProgressDialogViewModel<IProgressContentViewModel> CreateProgressDialog(string title, string message)
        {
            var dialog = new ProgressDialog();
            Record(new ShownDialog(title, message, null, dialog));
            return dialog;
        }
    }
}
