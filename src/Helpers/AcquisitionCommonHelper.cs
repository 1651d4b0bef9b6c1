/*
 * Classifies scan resolutions: any square resolution counts as big snapshot, and a square one of
 * height 8192 or more also as big resolution, e.g. 8192x8192 yes, 4096x4096 no.
 */
using Rendario.Applications.SAL;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Helpers {
	public class AcquisitionCommonHelper {
		public static bool IsBigSnapshotResolution(int width, int height) {
			return width == height;
		}

		public static bool IsBigSnapshotResolution(ScanResolution resolution) {
			return IsBigSnapshotResolution(resolution.Width, resolution.Height);
		}

		public static bool IsBigSnapshotAndBigResolution(ScanResolution resolution) {
			return IsBigSnapshotResolution(resolution) && resolution.Height >= 8192;
		}
	}
}
