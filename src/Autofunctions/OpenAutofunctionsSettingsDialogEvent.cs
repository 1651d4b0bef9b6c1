/*
 * Event payload pairing an autofunction definition with an untyped parameter; both are public
 * mutable fields, so receivers may change them.
 */
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Autofunctions {
	public class OpenAutofunctionsSettingsDialogEvent {
		public IAutofunctionDefinition AutofunctionDefinition;
		public object Param;

		public OpenAutofunctionsSettingsDialogEvent(IAutofunctionDefinition autofunctionDefinition, object param) {
			AutofunctionDefinition = autofunctionDefinition;
			Param = param;
		}
	}
}
