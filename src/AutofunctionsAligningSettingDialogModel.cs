/*
 * Builds a non-modal dialog around an autofunction settings view and keeps its align button in
 * step with the energy setup's aligning state. The constructor takes the energy setup from the
 * multi-energy aligning view model, subscribes to its property changes and unsubscribes when the
 * dialog closes. After the Ok/Cancel preset it adds either an align button, whose command combines
 * align-all with the dialog's cancel command, or a plain Ok button bound only to cancel. Each
 * AligningState change reruns SetupButtons, which rewrites the align button's text and tooltip.
 */
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons;
using Plugin.SEM.Infrastructure;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class AutofunctionsAligningSettingDialogModel : AutofunctionsDialogModel
    {
        private ButtonViewModel alignButton;
        private ButtonViewModel setupButton;

        private EnergySetupViewModel energySetupViewModel;

        public AutofunctionsAligningSettingDialogModel(AutofunctionsSettingViewModel content,
            MultiEnergyAligningViewModel multiEnergyAligningViewModel, bool showAlignButton)
        {
            Content = content;
            IsModal = false;

            this.energySetupViewModel = multiEnergyAligningViewModel.EnergySetupViewModel;
            this.energySetupViewModel.PropertyChanged += EnergySetupViewModel_PropertyChanged;
            // Detaching on Closing stops the energy setup's event from reaching a dialog that has
            // closed, and from keeping that dialog referenced through the handler.
            Closing += (sender, e) => this.energySetupViewModel.PropertyChanged -= EnergySetupViewModel_PropertyChanged;

            // Combining AlignAllCommand with CancelCommand ties starting alignment to the dialog's
            // cancel path in a single button.
            alignButton = new ButtonViewModel(new CompositeCommand(multiEnergyAligningViewModel.AlignAllCommand, CancelCommand))
            {
                IsCancel = true,
                IsDefault = false,
                IsEnabled = true
            };
            setupButton = new ButtonViewModel(CancelCommand)
            {
                Text = "Ok",
                IsDefault = false,
                IsCancel = true,
            };
            this.SetButtonPreset(ButtonPreset.Ok_Cancel);
            if (showAlignButton)
            {
                Buttons.Add(alignButton);
            }
            else
            {
                Buttons.Add(setupButton);
            }
            // Called once here so the button matches the state at construction time, since later
            // updates come only from the property-changed handler; it runs even when the align
            // button is not shown.
            SetupButtons();
        }

        private void EnergySetupViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on the energy setup leave the button untouched.
            if (e.PropertyName == nameof(energySetupViewModel.AligningState))
            {
                SetupButtons();
            }
        }

        private void SetupButtons()
        {
            switch (energySetupViewModel.AligningState)
            {
                case AligningState.Aligning:
                    alignButton.Text = "Stop alignment";
                    alignButton.ToolTip = "Stop alignment";
                    break;

                case AligningState.TilesetAlreadyAcquired:
                    alignButton.Text = "Align";
                    alignButton.ToolTip = "Tileset already acquired";
                    break;

                case AligningState.NoAutofunctionSelected:
                    alignButton.Text = "Align";
                    alignButton.ToolTip = "No autofunction selected";
                    break;

                case AligningState.OtherJobIsRunning:
                    alignButton.Text = "Align";
                    alignButton.ToolTip = "Job is running";
                    break;

                case AligningState.StoppingAlignment:
                    alignButton.Text = "Stop alignment";
                    alignButton.ToolTip = "Stopping alignment..";
                    break;

                // Any other state sets the text and clears the tooltip of the previous state.
                default:
                    alignButton.Text = "Align";
                    alignButton.ToolTip = null;
                    break;
            }
        }
    }
}
