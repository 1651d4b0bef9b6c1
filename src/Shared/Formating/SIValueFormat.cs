/*
 * Three SI formatting modes, numbered implicitly from zero.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating {
	public enum SIValueFormat {
		SI,
		SIUsingPrecision,
		SIUsingSignificantDigits,
	}
}
