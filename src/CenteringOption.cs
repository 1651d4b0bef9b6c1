/*
 * Three centering choices, numbered implicitly from zero.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels {
	public enum CenteringOption {
		Nothing,
		Center,
		CenterAndZoom,
	}
}
