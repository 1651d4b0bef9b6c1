/*
 * Six alignment states, numbered implicitly from zero in declared order.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels {
	public enum AligningState {
		ReadyToAlign,
		Aligning,
		StoppingAlignment,
		TilesetAlreadyAcquired,
		NoAutofunctionSelected,
		OtherJobIsRunning
	}
}
