using Rendario.Applications.SAL;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Helpers {
	/// <summary>
	/// Uses the same square rule as AcquisitionCommonHelper, so the two must be changed together.
	/// </summary>
	public static class ScanResolutionExt {
		/// <summary>
		/// Indicates if the specified resolution is big snapshot. Big snapshot bit is set if the resolution width equal to height.
		/// </summary>
		/// <param name="res"> Image resolution </param>
		/// <returns> True if the specified resolution is big snapshot, false otherwise </returns>
		public static bool IsBigSnapshot(this ScanResolution res) {
			return res.Width == res.Height;
		}

		/// <summary>
		/// Indicates if the specified resolution is big snapshot. Big snapshot bit is set if the resolution width equal to height.
		/// </summary>
		/// <param name="res"> Image resolution </param>
		/// <returns> True if the specified resolution is big snapshot, false otherwise </returns>
		public static bool IsBigSnapshot(this ScanResolution? res) {
			// A null resolution is never a big snapshot.
			return res.HasValue && res.Value.IsBigSnapshot();
		}
	}
}
