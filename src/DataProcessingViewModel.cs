/*
 * Declares a change-notifying interface that exposes whether volume-scope job parameters are
 * editable, and a processing-status enum whose Description attributes hold the text for each
 * status.
 */
using System.ComponentModel;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels {
	/// <summary>
	/// Implementers raise PropertyChanged so views can track the editable flag.
	/// </summary>
	public interface IVolumeScopeJobParametersEditable : INotifyPropertyChanged {
		bool VolumeScopeJobParametersEditable { get; }
	}
	public enum ProcessingSetupStatus {
		[Description("No planes to be processed")]
		NoData,
		[Description("Processing service is not available")]
		PsNotAvailable,
		[Description("Processing service is loading")]
		PsLoading,
		[Description("Processing...")]
		Processing,
		[Description("All planes are processed")]
		AllProcessed,
		[Description("Partially processed")]
		PartiallyProcessed,
		[Description("Nothing processed")]
		NothingProcessed,
		[Description("Processing is suspended")]
		Suspended,
		[Description("Reseting")]
		Reseting,
		[Description("Pausing")]
		Pausing,
		[Description("")]
		Unknown,
	}
}
