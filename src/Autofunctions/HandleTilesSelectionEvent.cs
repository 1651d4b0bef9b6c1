/*
 * Event payload carrying one tile-selection request, fixed at construction.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Autofunctions {
	public class HandleTilesSelectionEvent {
		public TilesSelectionRequest Request { get; }
		public HandleTilesSelectionEvent(TilesSelectionRequest request) {
			Request = request;
		}
	}
}
