/*
 * Three tile-selection request kinds, carried by HandleTilesSelectionEvent.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Autofunctions {
	public enum TilesSelectionRequest {
		StartTilesSelection,
		RefreshTileSelection,
		FinishTileSelection,
	}
}
