/*
 * Immutable event payload bundling a MultiEnergyAligningViewModel with a ShowAlignButton flag;
 * both are set once in the constructor and have no setters.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Autofunctions {
	public class OpenAutofunctionsAligingDialogEvent {
		public MultiEnergyAligningViewModel MultiEnergyAligningViewModel { get; }
		public bool ShowAlignButton { get; }
		public OpenAutofunctionsAligingDialogEvent(MultiEnergyAligningViewModel multiEnergyAligningViewModel, bool showAlignButton) {
			MultiEnergyAligningViewModel = multiEnergyAligningViewModel;
			ShowAlignButton = showAlignButton;
		}
	}
}
