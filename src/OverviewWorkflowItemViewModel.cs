/*
 * Backs an overview workflow step with three commands. One opens user guidance for the configured
 * approach workflow, one applies scan conditions from the active tileset template to the
 * microscope, and one takes a snapshot that becomes a new aligning tile layer. Command
 * availability follows the guidance synchronizer's availability, job activity in jobtools, and
 * whether the vacuum mode has a default template. Snapshot parameters start as a copy of the
 * active template's parameters and are overwritten with live microscope settings. When the job
 * ends, a callback builds, selects and visits the new layer, then refreshes the command.
 */
#region Imports

using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Maps.Common.Extensions;
using Maps.Common.Services;
using Maps.LoggingService;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Interfaces.Services;
using Plugin.SEM.Model.Project;
using System;
using System.Threading.Tasks;

#endregion

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
	public class OverviewWorkflowItemViewModel : BindableBase
	{
		private readonly IXtuiParametersSynchronizer xtuiParameterSynchronizer;

		public IMapsCommand OpenUserGuidanceCommand { get; }

		public IMapsCommand SetScanSettingsCommand { get; }

		public IMapsCommand TakeOverviewAndCreateTilesetCommand { get; }

		/// <summary>
		/// Recomputed on every read. RaiseOverviewExecutabilityChange announces it together with
		/// the snapshot command's state, so both follow the job activity reported by jobtools.
		/// </summary>
		public string OverviewTooltip
		{
			get
			{
				if (jobtools.IsSomeJobActive)
				{
					return "Cannot start while other jobs are running.";
				}

				return $"Overview image acquiring is in progress.";
			}
		}

		private readonly IAcquisitionManager acquisitionManager;
		private readonly ISemProjectHelper semProjectHelper;
		private readonly JobTools jobtools;
		private readonly ISemMicroscopeManager microscopeManager;
		private readonly ISemSettingsService settingsService;
		private readonly IDialogService dialogService;
		private readonly IDispatcherService dispatcher;
		private readonly ITileSetTemplatesService templatesService;
		private readonly IViewerService viewerService;

		public OverviewWorkflowItemViewModel(
			IXtuiParametersSynchronizer xtuiParameterSynchronizer,
			IAcquisitionManager acquisitionManager,
			ISemProjectHelper semProjectHelper,
			JobTools jobtools,
			ISemMicroscopeManager microscopeManager,
			ISemSettingsService settingsService,
			IDialogService dialogService,
			IDispatcherService dispatcher,
			ITileSetTemplatesService templatesService,
			IViewerService viewerService)
		{
			this.xtuiParameterSynchronizer = xtuiParameterSynchronizer;
			this.acquisitionManager = acquisitionManager;
			this.semProjectHelper = semProjectHelper;
			this.jobtools = jobtools;
			this.microscopeManager = microscopeManager;
			this.settingsService = settingsService;
			this.dialogService = dialogService;
			this.dispatcher = dispatcher;
			this.templatesService = templatesService;
			this.viewerService = viewerService;

			this.xtuiParameterSynchronizer.AvailabilityChanged += XtuiParameterSynchronizer_AvailabilityChanged;
			jobtools.CurrentJobChanged += Jobtools_JobDirectorStateChanged;

			OpenUserGuidanceCommand = new MapsCommand(_ => OpenUserGuidanceExecute(), OpenUserGuidanceCanExecute, nameof(OpenUserGuidanceCommand), false);
			SetScanSettingsCommand = new MapsCommand(_ => SetScanSettingsExecute(), SetScanSettingsCanExecute, nameof(SetScanSettingsCommand), false);
			TakeOverviewAndCreateTilesetCommand = new MapsCommand(_ => TakeOverviewAndCreateTilesetExecute(), TakeOverviewAndCreateTilesetCanExecute, nameof(TakeOverviewAndCreateTilesetCommand), false);
		}

		private void Jobtools_JobDirectorStateChanged(object sender, EventArgs e)
		{
			RaiseOverviewExecutabilityChange();
		}

		private void XtuiParameterSynchronizer_AvailabilityChanged(object sender, EventArgs e)
		{
			// Only the guidance command depends on the synchronizer, and its re-check is queued on
			// the dispatcher rather than run by the event's caller.
			dispatcher.BeginInvoke(new Action(() => { OpenUserGuidanceCommand.RaiseCanExecuteChanged(); }));
		}

		private void RaiseOverviewExecutabilityChange()
		{
			// Both notifications are queued as one dispatcher action, so the tooltip and the
			// command's enabled state refresh together.
			dispatcher.BeginInvoke(new Action(() =>
			{
				OnPropertyChanged(nameof(OverviewTooltip));
				TakeOverviewAndCreateTilesetCommand.RaiseCanExecuteChanged();
			}));
		}

		private bool OpenUserGuidanceCanExecute()
		{
			return xtuiParameterSynchronizer.IsAvailable();
		}

		private void OpenUserGuidanceExecute()
		{
			var workflowName = settingsService.Settings.XtuiSettings.ApproachWorkflowName;
			var workflowPage = settingsService.Settings.XtuiSettings.ApproachWorkflowPage;
			xtuiParameterSynchronizer.ShowUserGuidance(workflowName, workflowPage);
		}

		/// <summary>
		/// Returns true only when a microscope manager exists and DefaultTemplates holds an entry
		/// keyed by the current vacuum mode. A mode with no entry leaves the command disabled.
		/// </summary>
		private bool SetScanSettingsCanExecute()
		{
			if (microscopeManager != null)
			{
				var vacuumMode = microscopeManager.GetVacuumMode();
				if (settingsService.Settings.TemplatesSettings.DefaultTemplates.ContainsKey(vacuumMode))
				{
					return true;
				}
			}

			return false;
		}

		private void SetScanSettingsExecute()
		{
			// The outer task keeps the caller free while the dialog shows and the inner task is
			// awaited. Progress moves through 10, 30, 50, 70 and 90 as each setting is applied,
			// and reaches 100 just before closing.
			Task.Run(() =>
			{
				IProgressDialogViewModel<IProgressContentViewModel> applyScanConditionsDialog = MapsServices.GetService<Maps.Plugins.Interfaces.Services.DialogFactoryService.IDialogFactoryService>().CreateProgressDialog("Applying scan conditions", "Applying scan conditions");
				applyScanConditionsDialog.IsCancelVisible = false;
				applyScanConditionsDialog.ShowDialog();
				applyScanConditionsDialog.Content.UpdateProgress(10);

				var task = Task.Run(() =>
				{
					// get info from template
					var acqParams = GetAcqForActiveTemplate();
					var refEnergyLevel = acqParams.MeaSettings.ReferenceEnergyLevel;

					//applying parameters

					// animate applyScanConditionsDialog
					applyScanConditionsDialog.Content.UpdateProgress(10);

					// apply energy settings
					acquisitionManager.SetBasicEnergySettings(acqParams.BeamType, refEnergyLevel);

					// animate applyScanConditionsDialog
					applyScanConditionsDialog.Content.UpdateProgress(30);

					// apply scan rotation
					microscopeManager.SetScanRotationDeg(acqParams.BeamType, settingsService.Settings.DefaultScanRotation_deg);

					// animate applyScanConditionsDialog
					applyScanConditionsDialog.Content.UpdateProgress(50);

					// change electron optics usecase
					if (settingsService.Settings.Instrument.CanChangeBeamMode)
					{
						// When the template's parameters carry no beam mode, Operational is used.
						microscopeManager.SetElectronOpticalUsecase(acqParams.VsAcquisitionParameters.BeamMode ?? BeamMode.Operational);
					}

					// animate applyScanConditionsDialog
					applyScanConditionsDialog.Content.UpdateProgress(70);

					// apply image acquisition parameters
					acquisitionManager.SetSemImageAcquisitionSettings(acqParams, null, refEnergyLevel);

					// animate applyScanConditionsDialog
					applyScanConditionsDialog.Content.UpdateProgress(90);
				});

				try
				{
					// Wait rethrows any failure of the inner task wrapped in an
					// AggregateException. A failing setting therefore skips the remaining steps
					// and is logged and reported, and the dialog still reaches 100 and closes.
					task.Wait();
				}
				catch (AggregateException e)
				{
					Log.Error(this, "Error sending workflow scan settings", e);
					dialogService.ShowMessage("Error", "Cannot set scan settings.");
				}

				applyScanConditionsDialog.Content.UpdateProgress(100);
				applyScanConditionsDialog.Close();
			});
		}

		private ISemAcquisitionParameters GetAcqForActiveTemplate()
		{
			var template = templatesService.ActivateTemplate;
			// The as cast yields null when the active template's plugin parameters are not SEM
			// acquisition parameters.
			return template.PluginParametersObject as ISemAcquisitionParameters;
		}

		/// <summary>
		/// A snapshot may start only while jobtools reports no active job.
		/// </summary>
		private bool TakeOverviewAndCreateTilesetCanExecute() { return !jobtools.IsSomeJobActive; }

		private void TakeOverviewAndCreateTilesetExecute()
		{
			// get acquisition parameters from template
			ISemAcquisitionParameters currentParams = GetAcqForActiveTemplate();

			// copy acquisition parameters to be on the safe side when job trasnformed them
			var acquisitionParameters = new SemAcquisitionParameters();

			acquisitionParameters.CopyFrom(currentParams);
			// The template's values are kept for everything else. Field width, dwell time, frame
			// count, line integration, interlacing and resolution are replaced by what the
			// microscope currently uses for this beam type.
			acquisitionParameters.Hfw = microscopeManager.GetHfw(acquisitionParameters.BeamType).ToRendarioType();
			acquisitionParameters.DwellTime = microscopeManager.Acquisition.GetDwellTime(acquisitionParameters.BeamType).ToRendarioType();
			acquisitionParameters.MeaSettings.ReferenceNumberOfFrames = microscopeManager.Acquisition.GetNumberOfFrames(acquisitionParameters.BeamType);
			acquisitionParameters.LineIntegration = (uint)microscopeManager.Acquisition.GetLineIntegration(acquisitionParameters.BeamType);
			acquisitionParameters.ScanInterlacing = (uint)microscopeManager.Acquisition.GetScanInterlacing(acquisitionParameters.BeamType);

			var currentResolution = microscopeManager.Acquisition.GetScanResolution(acquisitionParameters.BeamType);
			// Field height follows the scan aspect ratio. Multiplying by 1d makes the division
			// floating point, so 1024 over 1536 gives about 0.667 instead of integer 0, and a 300
			// µm field width yields a height of about 200 µm.
			Rendario.Types.Length height = acquisitionParameters.Hfw * (currentResolution.Height * 1d / currentResolution.Width);
			acquisitionParameters.ScanResolution = currentResolution;

			var jobParameters = Translator.CreateSnapshotJobParameters(acquisitionParameters, null, height);

			// center quad
			jobParameters.Quad = new Quad(jobParameters.Quad.Index);

			Action onSnapshotFinished = () =>
			{
				try
				{
					// The layer-building steps run only when the job parameters carry a field of
					// view; otherwise the callback goes straight to its finally block.
					if (jobParameters.Fov != null)
					{
						// show fov
						viewerService.CenterAndZoomOn(jobParameters.Fov);

						// create a tileLayer from snapshot

						// create layer from template created with current main parameters
						var layer = CreateAligningLayerFromTemplate(acquisitionParameters.BeamType, "AligningTileset");

						// uncheck IsSelected for acquisition, for having auto focus and fast scanning
						semProjectHelper.GetTilesetParameters(layer).IsSelectedForAcquisition = false;

						// select layer
						semProjectHelper.Maps.SelectionService.SelectLayer(layer);

						// go to fov
						GoToFOV(layer, acquisitionParameters.BeamType);
					}
				}
				finally
				{
					// regain ability of further snapshot commands
					dispatcher.BeginInvoke(new Action(TakeOverviewAndCreateTilesetCommand.RaiseCanExecuteChanged));
				}
			};

			// The callback runs after the snapshot job ends. Its finally block refreshes the
			// command's state even if layer creation or stage movement throws.
			jobtools.EnqueueAndStartSingleJob(jobParameters, onSnapshotFinished);
		}

		/// <summary>
		/// The stage first moves to the layer's origin, and then the field width is set to the
		/// layer's total field width.
		/// </summary>
		private void GoToFOV(ITileLayer tileLayer, BeamType beamType)
		{
			// go to center stage for calibration
			microscopeManager.Stage.MoveTo(tileLayer.Origin.ToBaseType(), SemPositionParameters.GetAcquisitionNoCorrection(beamType));

			// set HFW for correct zoom
			microscopeManager.SetHfw(beamType, tileLayer.TotalHfw.ToQuantity(), false);
		}

		private ITileLayer CreateAligningLayerFromTemplate(BeamType beamType, string tilesetName)
		{
			// Position and scan rotation are read with uncorrected acquisition positioning for the
			// beam. The layer is anchored at the current stage X and Y in meters, with the current
			// scan rotation.
			Position currentPos = microscopeManager.Stage.GetCurrentStagePosition(SemPositionParameters.GetAcquisitionNoCorrection(beamType));
			double currentRotation = microscopeManager.GetScanRotationDeg(beamType);
			var pos = new AcquisitionPosition(currentPos.X.Value.Meters, currentPos.Y.Value.Meters, currentRotation);
			// create tilelayer
			var vacuumMode = microscopeManager.GetVacuumMode();
			// The template comes from the current vacuum mode, not from the active template used
			// for the snapshot.
			var template = semProjectHelper.GetDefaultTemplateForMode(vacuumMode);
			// The layer rotation is the stage's R angle in degrees, or 0 when the stage reports no
			// rotation.
			return semProjectHelper.CreateTileLayerFromTemplate(
				template, pos, tilesetName,
				null,
				rotation_deg: currentPos.R?.Degrees ?? 0);
		}
	}
}
