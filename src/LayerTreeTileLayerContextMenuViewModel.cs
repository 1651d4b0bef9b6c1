/*
 * Drives a layer-tree context menu for tile layers with three commands: push the layer's grid
 * settings to the microscope, pull microscope settings into the layer, and send stitching-derived
 * magnification and rotation corrections to the microscope. The constructor resolves services,
 * subscribes to selection, lock, connection, job-state and tile-layer events, then builds the
 * commands. Each of those events is queued through the dispatcher into UpdateState. UpdateState
 * recomputes the three Can* flags from the current selection and system state, then raises
 * CanExecuteChanged so the menu enables or disables each command. The command methods act on
 * whatever layer is selected when they run.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;

using Maps.Common.Extensions;
using Maps.LoggingService;
using Maps.Plugins.Services.Layers.DataCache;

using Plugin.SEM.Infrastructure.Extensions;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
	using System;

	using Maps.Common.PerseusBase;
	using Maps.LoggingService;
	using Maps.Plugins.Interfaces;
	using Maps.Plugins.Interfaces.Services;
	using Maps.Plugins.Interfaces.Services.DialogService;
	using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
	using Maps.Plugins.Services;
	using Maps.Plugins.Services.Layers.DataCache;
	using Maps.Plugins.ViewModels;

	using LayerPermission = Maps.Plugins.DataTypes.LayerPermission;

	public class LayerTreeTileLayerContextMenuViewModel : ViewModelBase
	{
		/// <summary>
		/// Used for the services resolved in the constructor and again for a fresh
		/// IStitchingService lookup in every UpdateState and alignment run.
		/// </summary>
		private readonly IServiceLocator serviceFactory;
		private readonly ISemMicroscopeManager microscopeManager;

		private readonly IPluginDescriptor pluginDescriptor;

		private readonly ISelectionService selectionService;

		private readonly IDispatcherService dispatcherService;

		private readonly ISystemLockService systemLockService;

		private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;

		private readonly IDialogService dialogService;

		private readonly IAcquisitionJobDirector jobDirector;

		private readonly ISemTileLayerManager tileLayerManager;

		private readonly ILayersManagerService layersManagerService;

		private readonly MEA.JobTools jobTools;

		/// <summary>
		/// The services are resolved from serviceFactory before any subscription, because the
		/// subscriptions below dereference them.
		/// </summary>
		public LayerTreeTileLayerContextMenuViewModel(IServiceLocator serviceFactory, ISemMicroscopeManager microscopeManager, ISemTileLayerManager tileLayerManager, IPluginDescriptor pluginDescriptor, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, JobTools jobTools)
		{
			this.jobTools = jobTools;
			this.serviceFactory = serviceFactory;
			this.microscopeManager = microscopeManager;
			this.tileLayerManager = tileLayerManager;
			this.pluginDescriptor = pluginDescriptor;
			this.tileLayerDataCache = tileLayerDataCache;

			this.selectionService = serviceFactory.GetService<ISelectionService>();
			this.dispatcherService = serviceFactory.GetService<IDispatcherService>();
			this.systemLockService = serviceFactory.GetService<ISystemLockService>();
			this.jobDirector = serviceFactory.GetService<IAcquisitionJobDirector>();
			this.dialogService = serviceFactory.GetService<IDialogService>();
			this.layersManagerService = serviceFactory.GetService<ILayersManagerService>();

			// hook up the services
			this.selectionService.CurrentLayerChanged += EventHandlerUpdateState;
			// Both selection events feed the same handler, since any selection change can alter
			// every flag.
			this.selectionService.SelectedLayersChanged += EventHandlerUpdateState;

			this.systemLockService.IsLockedChanged += EventHandlerUpdateState;

			this.microscopeManager.IsConnectedChanged += EventHandlerUpdateState;
			// This event's bool payload is ignored; its handler only queues UpdateState, like the
			// shared handler.
			this.microscopeManager.CanRotateStageChanged += this.microscopeManager_CanRotateStageChanged;

			this.jobDirector.StateChanged += EventHandlerUpdateState;
			this.layersManagerService.TileLayerReset += EventHandlerUpdateState;
			this.layersManagerService.TileLayerResized += EventHandlerUpdateState;

			// The CanExecute of each command reads a flag that UpdateState computes, and the
			// execute lambdas ignore the command parameter.
			this.ApplyGridSettingsToMicroscopeCommand = new MapsCommand(
				param => this.ApplyGridSettingsToMicroscope(),
				() => this.CanApplyGridSettingsToMicroscope,
				"ApplyGridSettingsToMicroscopeCommand",
				false);

			this.ApplyMicroscopeSettingsToGridCommand = new MapsCommand(
				param => this.ApplyMicroscopeSettingsToGrid(),
				() => this.CanApplyMicroscopeSettingsToGrid,
				"ApplyMicroscopeSettingsToGridCommand",
				false);

			this.SetMagAndRotationAlignmentCommand = new MapsCommand(
				_ => this.SetMagAndRotationAlignment(),
				() => this.CanSetMagRotationAlignment,
				"SetMagAndRotationAlignmentCommand",
				false);

			// Runs after the three commands exist, because UpdateState calls
			// RaiseCanExecuteChanged on them. It runs synchronously so the flags are correct
			// before any event fires.
			this.UpdateState();
		}

		private void microscopeManager_CanRotateStageChanged(object sender, EventArgs<bool> e)
		{
			// Queues UpdateState through the dispatcher instead of running it inside the event
			// call.
			this.dispatcherService.BeginInvoke(new Action(() => { UpdateState(); }));
		}

		#region command methods

		private void EventHandlerUpdateState(object sender, EventArgs e)
		{
			this.dispatcherService.BeginInvoke(new Action(() => { UpdateState(); }));
		}

		private void UpdateState()
		{
			// Any exception is logged and swallowed; flags assigned before the failure keep their
			// new values, and the rest keep their old ones.
			try
			{
				// Can Apply or set any settings if: Microscope is connected, system is not locked and not acquiring
				bool microscopeManagerIsAvailable = this.microscopeManager.IsConnected && !this.systemLockService.IsLocked && this.jobDirector.State == JobState.Available;

				// tileLayer is null whenever the selection isn't a tile layer, and
				// layerIsTileLayerType guards the dereferences that follow.
				bool layerIsTileLayerType = this.selectionService.CurrentLayer is ITileLayer;
				var tileLayer = this.selectionService.CurrentLayer as ITileLayer;

				bool layerIsSemTileLayer = layerIsTileLayerType && this.tileLayerManager.CanServe(tileLayer);
				// Because of short-circuiting, Permissions is read only when CurrentLayer passed
				// the ITileLayer test.
				bool layerIsEditable = layerIsTileLayerType && this.selectionService.CurrentLayer.Permissions.HasFlag(LayerPermission.CanEdit);

				// Looked up on every update; a null result disables alignment.
				var stitchService = this.serviceFactory.GetService<IStitchingService>();

				// MAG/ROTATION
				if (stitchService != null)
				{
					// Either a scan-rotation offset or an HFW correction is enough to enable
					// alignment. tileLayer is passed as it is, including null for non-tile
					// selections.
					this.CanSetMagRotationAlignment = (stitchService.CanGetScanRotationOffset(tileLayer) || stitchService.CanGetHfwCorrection(tileLayer)) && microscopeManagerIsAvailable;
				}
				else
				{
					this.CanSetMagRotationAlignment = false;
				}
				
				// Example: microscope connected, system unlocked, job state Available, and an
				// editable layer the tile manager serves give true; locking the system turns it
				// false on the next update.
				this.CanApplyGridSettingsToMicroscope = microscopeManagerIsAvailable && layerIsSemTileLayer && layerIsEditable;
				// This also requires that the layer has no acquired tiles. HasAcquiredTiles is
				// read only when the earlier terms hold, so tileLayer is non-null there.
				this.CanApplyMicroscopeSettingsToGrid = microscopeManagerIsAvailable && layerIsSemTileLayer && layerIsEditable && !tileLayer.HasAcquiredTiles;
				// Raised after all flags are set, so each command re-reads a consistent state.
				this.ApplyGridSettingsToMicroscopeCommand.RaiseCanExecuteChanged();
				this.ApplyMicroscopeSettingsToGridCommand.RaiseCanExecuteChanged();
				this.SetMagAndRotationAlignmentCommand.RaiseCanExecuteChanged();
			}
			catch (Exception e)
			{
				Log.Error(this, "Exception caught in LayerTreeTileLayerContextMenuViewModel.UpdateState", e);
			}
		}

		private bool canSetMagRotationAlignment;
		/// <summary>
		/// The setter raises PropertyChanged on every assignment, even when the value doesn't
		/// change.
		/// </summary>
		public bool CanSetMagRotationAlignment
		{
			get
			{
				return this.canSetMagRotationAlignment;
			}

			set
			{
				this.canSetMagRotationAlignment = value;
				OnPropertyChanged("CanSetMagRotationAlignment");
			}
		}

		private bool canApplyGridSettingsToMicroscope;
		public bool CanApplyGridSettingsToMicroscope
		{
			get
			{
				return this.canApplyGridSettingsToMicroscope;
			}

			set
			{
				this.canApplyGridSettingsToMicroscope = value;
				OnPropertyChanged("CanApplyGridSettingsToMicroscope");
			}
		}

		private bool canApplyMicroscopeSettingsToGrid;
		public bool CanApplyMicroscopeSettingsToGrid
		{
			get
			{
				return this.canApplyMicroscopeSettingsToGrid;
			}

			set
			{
				this.canApplyMicroscopeSettingsToGrid = value;
				OnPropertyChanged("CanApplyMicroscopeSettingsToGrid");
			}
		}

		/// <summary>
		/// Multiplies the stitching HFW correction by the layer's existing multiplier and sends the
		/// product to the microscope. When scan rotation calibration is available and stitching found
		/// a rotation, it also adds the layer's stored rotation offset to the stitching offset. The
		/// user then sees the result, e.g. a product of 1.02 shows as 2%.
		/// </summary>
		private void SetMagAndRotationAlignment()
		{
			var tileLayer = this.selectionService.CurrentLayer as ITileLayer;
			var tileLayerParameters = this.tileLayerDataCache.GetParameters(tileLayer);
			// Nothing happens, and no dialog is shown, when the selection isn't a served tile
			// layer or has no cached parameters.
			if (tileLayer != null && this.tileLayerManager.CanServe(tileLayer) && tileLayerParameters != null)
			{
				var beamType = tileLayerParameters.BeamType;

				double newHfwCorrectionValue = this.serviceFactory.GetService<IStitchingService>().GetHfwCorrection(tileLayer);
				// Example: stitching returns 1.01 and the stored multiplier is 1.02, so 1.0302
				// goes to the microscope and the dialog shows 3.02%.
				newHfwCorrectionValue *= tileLayerParameters.HfwCorrectionMultiplier;

				((Manager.SemMicroscopeManager)this.microscopeManager).SetHfwCorrectionMultiplier(beamType, newHfwCorrectionValue);

				// Derived from the product, so the message reports the combined correction rather
				// than the stitching factor alone.
				var magCorrectionPercent = (newHfwCorrectionValue - 1) * 100;

				// Rotation is sent only when the microscope reports calibration for this beam and
				// stitching can supply an offset; otherwise the dialog mentions magnification
				// alone.
				if (this.microscopeManager.GetScanRotationCalibrationAvailable(beamType) && this.serviceFactory.GetService<IStitchingService>().CanGetScanRotationOffset(tileLayer))
				{
					// Converted to a quantity so that the layer's stored offset can be added to
					// it.
					var newRotationOffset = this.serviceFactory.GetService<IStitchingService>().GetScanRotationOffset(tileLayer).ToQuantity();

					var currentRotationCorrectionOffsetQ = tileLayerParameters.ScanRotationCorrectionOffset;
					// A missing stored offset leaves the stitching offset unchanged.
					if (currentRotationCorrectionOffsetQ != null)
					{
						newRotationOffset += currentRotationCorrectionOffsetQ;
					}

					((Manager.SemMicroscopeManager)this.microscopeManager).SetScanRotationCalibrationOffset(beamType, newRotationOffset);

					this.dialogService.ShowMessage(
						"Magnification and Scan Rotation Alignment",
						"Tile set HFW is corrected by " + magCorrectionPercent.ToString("0.##") +
						"% and scan rotation corrected by " + newRotationOffset.ToBaseType().Degrees.ToString("0.##") + "° for future tile set acquisitions.",
						MessageDialog.ButtonPreset.Ok,
						MessageDialog.DialogIcon.ShowInformationIcon);
				}
				else
				{
					this.dialogService.ShowMessage(
						"Magnification Alignment",
						"Tile set HFW is corrected by " + magCorrectionPercent.ToString("0.##") +
						"% for future tile set acquisitions.",
						MessageDialog.ButtonPreset.Ok,
						MessageDialog.DialogIcon.ShowInformationIcon);
				}
			}
		}

		/// <summary>
		/// Failures are logged and shown as an error dialog instead of escaping the command.
		/// </summary>
		private void ApplyGridSettingsToMicroscope()
		{
			try
			{
				var tileLayer = this.selectionService.CurrentLayer as ITileLayer;
				// This view model is passed along with the layer; tileLayer is null if the current
				// selection isn't a tile layer.
				this.microscopeManager.ApplyTileSetDefinition(this, tileLayer);
			}
			catch (Exception e)
			{
				Log.Error(this, "Exception caught in ApplyGridSettingsToMicroscope.", e);
				this.dialogService.ShowMessage("Error", "Unable to apply grid settings to microscope", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.ShowExclamationIcon);
			}
		}

		private void ApplyMicroscopeSettingsToGrid()
		{
			try
			{
				var tileLayer = this.selectionService.CurrentLayer as ITileLayer;
				// Uses the same selection lookup as ApplyGridSettingsToMicroscope, with the same
				// logging and dialog on failure.
				this.microscopeManager.ApplyMicroscopeSettings(tileLayer);
			}
			catch (Exception e)
			{
				Log.Error(this, "Exception caught in ApplyMicroscopeSettingsToGrid.", e);
				this.dialogService.ShowMessage("Error", "Unable to apply microscope settings", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.ShowExclamationIcon);
			}
		}

		#endregion
		/// <summary>
		/// The three commands are get-only and created once in the constructor.
		/// </summary>
		public IMapsCommand SetMagAndRotationAlignmentCommand { get; }

		public IMapsCommand ApplyGridSettingsToMicroscopeCommand { get; }

		public IMapsCommand ApplyMicroscopeSettingsToGridCommand { get; }
	}
}
