/*
 * Backs a processing-setup panel for the selected tile layer. It exposes that layer's processing
 * parameters as bindable properties and drives three async commands that start, pause and reset
 * processing. Start records its running task per tile layer in a concurrent dictionary, so a
 * repeated Start awaits the existing run and Pause or Reset can cancel it through the stored token
 * source. Events from the processing manager, status service, job director and project helper
 * become PropertyChanged notifications, which raise CanExecuteChanged on the commands, which in
 * turn recompute the IsProcessing, IsPausing and IsResetting flags. The two Await helpers turn
 * event-based status updates into tasks that the commands await before they finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Maps.LoggingService;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.EventArgs;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
  /// <summary>
  /// Selection-bound view model: TileLayer, SemAcquisitionParameters and OnModelChanged are
  /// inherited, and nearly every getter reads through the currently selected layer's parameters, so
  /// the values change with the selection.
  /// </summary>
  public class ProcessingSetupViewModel : SelectionBase
  {
    /// <summary>
    /// Texts shown as the reason a command cannot run; each CanXxx method picks one of them in a
    /// fixed priority order.
    /// </summary>
    private const string MessageLoading = "Loading...";
    private const string MessageNotAvailable = "Processing service is not availabe";
    private const string MessageResetting = "Resetting...";
    private const string MessagePausing = "Pausing...";
    private const string MessageProcessing = "Processing...";
    private const string MessageNoProcessing = "No plane is being processed";

    /// <summary>
    /// Source of IsLoading and IsAvailable; its AvailabilityChanged and LoadingStatusChanged events
    /// both trigger ReadFromModel.
    /// </summary>
    private readonly IProcessingManagerService manager;

    private readonly IDispatcherService dispatcher;
    private readonly ProcessingPlannerService processingPlanner;
    private readonly ISemProjectHelper semProjectHelper;
    private readonly IProcessingStatusService processingStatusService;
    private readonly ISemTileLayerManager semTileLayerManager;
    private readonly ISemProcessingManager semProcessingManager;
    private readonly IDialogService dialogService;

    /// <summary>
    /// Maps a tile layer to its running start task and the token source that cancels it.
    /// StartProcessing adds the entry; its finally block or TryCancelAsync removes it.
    /// </summary>
    private readonly ConcurrentDictionary<ITileLayer, (Task StartProcessingTask, CancellationTokenSource CancellationTokenSource)> tileLayersExistingTasks;
    private string cannotStartReason;
    private string cannotPauseReason;
    private string cannotResetReason;
    /// <summary>
    /// The PlaneInfos dictionary currently subscribed to, kept so its ValuePropertyChanged handler
    /// can be detached when SemAcquisitionParameters is replaced.
    /// </summary>
    private ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo> lastPlaneInfos;

    public ProcessingSetupViewModel(
      ISelectionService selectionService,
      ILayersManagerService layersManagerService,
      ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
      IProcessingManagerService manager,
      IDispatcherService dispatcher,
      ProcessingPlannerService processingPlanner,
      ISemProjectHelper semProjectHelper,
      IProcessingStatusService processingStatusService,
      ISemTileLayerManager semTileLayerManager,
      ISemProcessingManager semProcessingManager,
      IDialogService dialogService)
      : base(
        selectionService,
        layersManagerService,
        tileLayerDataCache,
        dispatcher: dispatcher)
    {
      this.manager = manager;
      this.dispatcher = dispatcher;
      this.processingPlanner = processingPlanner;
      this.semProjectHelper = semProjectHelper;
      this.processingStatusService = processingStatusService;
      this.semTileLayerManager = semTileLayerManager;
      this.semProcessingManager = semProcessingManager;
      this.dialogService = dialogService;
      // Every value of the RegistrationTransformations enum, offered as the choices for
      // ImageRegistrationTransformation.
      var registrationTransformationValues = Enum.GetValues(typeof(RegistrationTransformations)) as IEnumerable<RegistrationTransformations>;
      ImageRegistrationTransformationValues = new List<RegistrationTransformations>(registrationTransformationValues);
      RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
      tileLayersExistingTasks = new ConcurrentDictionary<ITileLayer, (Task StartProcessingTask, CancellationTokenSource CancellationTokenSource)>();
      // The commands are created before SetSubscription runs, because it subscribes to their
      // CanExecuteChanged events and would otherwise dereference unassigned properties.
      StartProcessingCommand = new MapsAsyncCommand(async () => await StartProcessing(), CanStartProcessing, nameof(StartProcessingCommand), false);
      PauseProcessingCommand = new MapsAsyncCommand(PauseProcessing, CanPauseProcessing, nameof(PauseProcessingCommand), false);
      ResetProcessingCommand = new MapsAsyncCommand(ResetProcessing, CanResetProcessing, nameof(ResetProcessingCommand), false);
      SetSubscription(true);
      // Property changes of this view model are fed back into command re-evaluation through
      // ProcessingSetupViewModel_PropertyChanged.
      PropertyChanged += ProcessingSetupViewModel_PropertyChanged;
    }

    #region Commands
    #region StartProcessingCommand
    /// <summary>
    /// Runs at most one start per tile layer at a time. If a start task is already registered for
    /// the layer, the call only awaits it. Otherwise it registers a new task with its token source,
    /// awaits it, and unregisters it in finally, so a failed or cancelled run leaves no entry
    /// behind. Returns without effect when no layer or parameters are selected.
    /// </summary>
    private async Task StartProcessing()
    {
      // The layer is captured once, so the later add and remove use the same key even if the
      // selection changes during the await.
      var tileLayer = TileLayer;
      if (tileLayer == null || SemAcquisitionParameters == null) return;

      if (tileLayersExistingTasks.TryGetValue(TileLayer, out var existingTasksObject))
      {
        await existingTasksObject.StartProcessingTask;
        return;
      }

      var cancellationTokenSource = new CancellationTokenSource();
      var newTask = StartProcessingTask(tileLayer, cancellationTokenSource);

      tileLayersExistingTasks.TryAdd(tileLayer, (newTask, cancellationTokenSource));

      try
      {
        Log.Info(this, "[+] Processing setup command StartProcessingCommand started on " + tileLayer.DisplayName);

        await newTask;

        Log.Info(this, "[+] Processing setup command StartProcessingCommand finished on " + tileLayer.DisplayName);
      }
      finally
      {
        tileLayersExistingTasks.TryRemove(tileLayer, out var _);
      }
    }

    /// <summary>
    /// When acquired planes still await processing, it simulates their acquisition while holding
    /// exclusive access to the layer. It then waits until every plane reports processed and the
    /// processing service reports the layer idle. With nothing pending, it only switches on
    /// ProcessAfterAcquisition.
    /// </summary>
    private async Task StartProcessingTask(ITileLayer tileLayer, CancellationTokenSource cancellationTokenSource)
    {
      if (IsAnyNotProcessedPlane)
      {
        // To avoid immediately setting @ProcessAfterAcquisition to true in ProcessingPlannerService.SimulateAcquisitionAsync,
        // which is not synchronous.
        SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;

        using (var accessObject = semProcessingManager.GetExclusiveAccess(tileLayer))
        {
          // The token source is handed on to the simulation. ProcessAfterAcquisition is set back
          // to true only after the simulation returns, while exclusive access is still held.
          await processingPlanner.SimulateAcquisitionAsync(tileLayer, true, null, true, accessObject, cancellationTokenSource);
          SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = true;
        }

        // This wait observes the same token, so a Pause or Reset that cancels the source ends it
        // early. Because planesCount is omitted, planes added meanwhile are tracked too.
        await AwaitAllPlaneInfosSetAs(true, tileLayer, SemAcquisitionParameters.ProcessingParameters?.PlaneInfos, cancellationTokenSource.Token);

        await AwaitPsFinishedProcessingAsync(ProjectGuid, tileLayer.Guid);
      }
      else
      {
        SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = true;
      }
    }

    /// <summary>
    /// Explains why Start is disabled. CanStartProcessing writes it each time it is queried; it is
    /// empty when Start can run, and PropertyChanged is raised only on an actual change.
    /// </summary>
    public string CannotStartReason
    {
      get => cannotStartReason;
      set
      {
        if (cannotStartReason != value)
        {
          cannotStartReason = value;
          OnPropertyChanged(nameof(CannotStartReason));
        }
      }
    }

    /// <summary>
    /// Checks conditions in priority order and records the first that applies; for example, while
    /// loading, the reason is the loading message even if processing is also running. Because
    /// &amp;&amp; binds tighter than ||, the processing message applies when the tileset is being
    /// processed, or when Start is executing while unprocessed planes remain.
    /// </summary>
    private bool CanStartProcessing()
    {
      if (IsLoading) CannotStartReason = MessageLoading;
      else if (!IsAvailable) CannotStartReason = MessageNotAvailable;
      else if (IsPausing) CannotStartReason = MessagePausing;
      else if (IsResetting) CannotStartReason = MessageResetting;
      else if (IsTilesetBeingProcessed || StartProcessingCommand.IsExecuting && IsAnyNotProcessedPlane) CannotStartReason = MessageProcessing;
      else if (ProcessAfterAcquisition) CannotStartReason = "Processing... (waiting for new planes)";
      else
      {
        CannotStartReason = string.Empty;
        return true;
      }

      return false;
    }
    #endregion
    #region PauseProcessingCommand
    /// <summary>
    /// Stops processing of the selected layer in this order: turn off ProcessAfterAcquisition,
    /// abort planned simulations, clear IsBeingProcessed on each plane, cancel and await any
    /// running start, then wait until the service reports the layer idle.
    /// </summary>
    private async Task PauseProcessing()
    {
      var tileLayer = TileLayer;
      if (tileLayer == null || SemAcquisitionParameters == null) return;

      Log.Info(this, "[+] Processing setup command PauseProcessingCommand started on " + tileLayer.DisplayName);

      // The Guid is captured up front, so the final wait targets this layer even if the selection
      // changes during the awaits.
      var tileLayerGuid = tileLayer.Guid;

      // delete plannings and set ProcessAfterAcquisition to false
      SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;
      await processingPlanner.AbortAcquisitionSimulationAsync(tileLayer);

      // Runs on a worker thread. ToList snapshots the values before filtering, so the concurrent
      // dictionary can change while flags are cleared.
      await Task.Run(() =>
      {
        foreach (var planeInfo in SemAcquisitionParameters.ProcessingParameters.PlaneInfos.Values.ToList().Where(x => x.IsBeingProcessed))
        {
          planeInfo.IsBeingProcessed = false;
        }
      });

      // Cancels the registered start, if any, and waits for it to end, so Pause finishes only
      // after the start task has stopped.
      await TryCancelAsync(tileLayer);

      // just in case the processing finished before we set the flag to false
      SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;

      await AwaitPsFinishedProcessingAsync(ProjectGuid, tileLayerGuid);

      Log.Info(this, "[+] Processing setup command PauseProcessingCommand finished on " + tileLayer.DisplayName);
    }

    /// <summary>
    /// Explains why Pause is disabled; CanPauseProcessing writes it, and it is empty when Pause can
    /// run.
    /// </summary>
    public string CannotPauseReason
    {
      get => cannotPauseReason;
      set
      {
        if (cannotPauseReason != value)
        {
          cannotPauseReason = value;
          OnPropertyChanged(nameof(CannotPauseReason));
        }
      }
    }

    /// <summary>
    /// Pause needs something running or armed: the service processing this layer, IsProcessing set,
    /// or ProcessAfterAcquisition on. Loading, unavailability, Pause's own execution and a running
    /// reset are checked first.
    /// </summary>
    private bool CanPauseProcessing()
    {
      if (IsLoading) CannotPauseReason = MessageLoading;
      else if (!IsAvailable) CannotPauseReason = MessageNotAvailable;
      else if (PauseProcessingCommand.IsExecuting) CannotPauseReason = MessagePausing;
      else if (IsResetting) CannotPauseReason = MessageResetting;
      else if (!IsProcessing && !IsTilesetBeingProcessed && !ProcessAfterAcquisition) CannotPauseReason = MessageNoProcessing;
      else
      {
        CannotPauseReason = string.Empty;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Removes the layer's entry first, so later Start calls no longer await this run, then cancels
    /// its token and awaits the task. Any exception from the cancelled task, including
    /// OperationCanceledException, is swallowed so Pause and Reset can continue. Does nothing when
    /// no start is registered.
    /// </summary>
    private async Task TryCancelAsync(ITileLayer tileLayer)
    {
      if (tileLayersExistingTasks.TryRemove(tileLayer, out var existingTasksObject))
      {
        try
        {
          existingTasksObject.CancellationTokenSource.Cancel();
          await existingTasksObject.StartProcessingTask;
        }
        catch (Exception)
        {
          // ignore
        }
      }
    }
    #endregion
    #region ResetProcessingCommand
    /// <summary>
    /// After the user confirms, stops activity as Pause does, resets plane processing state and
    /// deletes the layer's processed data on a worker thread, then waits until all planes report
    /// unprocessed and the service reports the layer idle. The dialog is shown before the selection
    /// is read.
    /// </summary>
    private async Task ResetProcessing()
    {
      // Only an explicit No aborts; any other result continues with the reset.
      if (dialogService.ShowMessage("Reset processing", "Are you sure you want to delete all processed data on selected tile set?",
            MessageDialog.ButtonPreset.YesNo, MessageDialog.DialogIcon.Question) == MessageDialog.Result.No)
      {
        Log.Info(this, "Processing Reset command canceled by user");
        return;
      }

      var tileLayer = TileLayer;
      if (tileLayer == null || SemAcquisitionParameters == null) return;

      Log.Info(this, "[+] Processing setup command ResetProcessingCommand started on " + tileLayer.DisplayName);

      var tileLayerGuid = tileLayer.Guid;

      SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;
      await processingPlanner.AbortAcquisitionSimulationAsync(tileLayer);

      // A running Start is cancelled before the data is removed, so it can neither fail on deleted
      // planes nor hand on new ones after the reset.
      await TryCancelAsync(tileLayer);

      await Task.Run(() =>
      {
        // Plane state is reset before the files are deleted. A deletion failure is logged and
        // rethrown, so the command's task faults and the later waits are skipped.
        SemAcquisitionParameters.ProcessingParameters.ResetProcessing(false);
        try
        {
          semTileLayerManager.DeleteProcessedData(tileLayer);
        }
        catch (Exception ex)
        {
          Log.Error(this, "Cannot delete processed data", ex);
          throw;
        }
      });

      // Cleared once more after the worker step, so the reset ends with the flag off, as Pause
      // does.
      SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = false;

      // No cancellation token is passed, so this waits until each plane in range is neither
      // processed nor being processed, or until the layer has no acquired tiles.
      await AwaitAllPlaneInfosSetAs(false, tileLayer, SemAcquisitionParameters.ProcessingParameters?.PlaneInfos, default(CancellationToken));

      await AwaitPsFinishedProcessingAsync(ProjectGuid, tileLayerGuid);

      Log.Info(this, "[+] Processing setup command ResetProcessingCommand finished on " + tileLayer.DisplayName);
    }

    /// <summary>
    /// Explains why Reset is disabled; CanResetProcessing writes it, and it is empty when Reset can
    /// run.
    /// </summary>
    public string CannotResetReason
    {
      get => cannotResetReason;
      set
      {
        if (cannotResetReason != value)
        {
          cannotResetReason = value;
          OnPropertyChanged(nameof(CannotResetReason));
        }
      }
    }

    /// <summary>
    /// Reset needs something to remove or stop: running or armed processing, or any plane that is
    /// processed or sent for processing. Loading, unavailability, Reset's own execution and a
    /// running pause are checked first.
    /// </summary>
    private bool CanResetProcessing()
    {
      if (IsLoading) CannotResetReason = MessageLoading;
      else if (!IsAvailable) CannotResetReason = MessageNotAvailable;
      else if (ResetProcessingCommand.IsExecuting) CannotResetReason = MessageResetting;
      else if (IsPausing) CannotResetReason = MessagePausing;
      else if (!IsProcessing && !IsTilesetBeingProcessed && !ProcessAfterAcquisition && !IsAnyProcessedData)
        CannotResetReason = "No data to be reset";
      else
      {
        CannotResetReason = string.Empty;
        return true;
      }

      return false;
    }
    #endregion
    #endregion

    /// <summary>
    /// Marshals to the dispatcher and raises CanExecuteChanged only on commands whose CanExecute
    /// reads the changed property. For example, IsResetting does not refresh Reset, because
    /// CanResetProcessing checks its own IsExecuting instead. Each CanExecuteChanged then runs
    /// EvaluateCommandsState through StartPauseResetCommand_CanExecuteChanged.
    /// </summary>
    private void ProcessingSetupViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      dispatcherService.BeginInvoke(() =>
      {
        switch (e.PropertyName)
        {
          case nameof(IsLoading):
          case nameof(TileLayer):
          case nameof(IsAvailable):
          case nameof(ProcessAfterAcquisition):
          case nameof(IsTilesetBeingProcessed):
            StartProcessingCommand.RaiseCanExecuteChanged();
            PauseProcessingCommand.RaiseCanExecuteChanged();
            ResetProcessingCommand.RaiseCanExecuteChanged();
            break;
          case nameof(IsResetting):
            StartProcessingCommand.RaiseCanExecuteChanged();
            PauseProcessingCommand.RaiseCanExecuteChanged();
            break;
          case nameof(IsPausing):
            StartProcessingCommand.RaiseCanExecuteChanged();
            ResetProcessingCommand.RaiseCanExecuteChanged();
            break;
          case nameof(IsProcessing):
          case nameof(IsAnyProcessedData):
            PauseProcessingCommand.RaiseCanExecuteChanged();
            ResetProcessingCommand.RaiseCanExecuteChanged();
            break;
        }
      });
    }

    /// <summary>
    /// Attaches (true) or detaches (false) the same nine handlers, so the two branches must stay in
    /// step. In this class only the constructor calls it, with true.
    /// </summary>
    private void SetSubscription(bool subscribe)
    {
      if (subscribe)
      {
        semProjectHelper.SemProjectSettingsChanged += SemProjectHelper_SemProjectSettingsChanged;
        StartProcessingCommand.CanExecuteChanged += StartPauseResetCommand_CanExecuteChanged;
        PauseProcessingCommand.CanExecuteChanged += StartPauseResetCommand_CanExecuteChanged;
        ResetProcessingCommand.CanExecuteChanged += StartPauseResetCommand_CanExecuteChanged;
        manager.AvailabilityChanged += Manager_AvailabilityChanged;
        manager.LoadingStatusChanged += Manager_LoadingStatusChanged;
        semProjectHelper.JobDirectorService.StateChanged += JobDirectorService_StateChanged;
        processingStatusService.TileLayerProcessingChanged += ProcessingStatusService_TileLayerProcessingChanged;
        processingStatusService.SemPlaneInfoChanged += ProcessingStatusService_SemPlaneInfoChanged;
      }
      else
      {
        semProjectHelper.SemProjectSettingsChanged -= SemProjectHelper_SemProjectSettingsChanged;
        StartProcessingCommand.CanExecuteChanged -= StartPauseResetCommand_CanExecuteChanged;
        PauseProcessingCommand.CanExecuteChanged -= StartPauseResetCommand_CanExecuteChanged;
        ResetProcessingCommand.CanExecuteChanged -= StartPauseResetCommand_CanExecuteChanged;
        manager.AvailabilityChanged -= Manager_AvailabilityChanged;
        manager.LoadingStatusChanged -= Manager_LoadingStatusChanged;
        semProjectHelper.JobDirectorService.StateChanged -= JobDirectorService_StateChanged;
        processingStatusService.TileLayerProcessingChanged -= ProcessingStatusService_TileLayerProcessingChanged;
        processingStatusService.SemPlaneInfoChanged -= ProcessingStatusService_SemPlaneInfoChanged;
      }
    }

    /// <summary>
    /// Reacts only to the suspension flag or to the whole settings object being replaced; both
    /// affect IsProcessingSuspended and therefore the displayed status.
    /// </summary>
    private void SemProjectHelper_SemProjectSettingsChanged(object sender, EventArgs<string> e)
    {
      if (e.Data == nameof(IsProcessingSuspended) || e.Data == nameof(ISemProjectHelper.SemProjectSettings))
      {
        OnPropertyChanged(nameof(IsProcessingSuspended));
        OnPropertyChanged(nameof(ProcessingSetupStatus));
      }
    }

    /// <summary>
    /// The event argument is not inspected, so any plane status update re-announces both aggregate
    /// plane flags, whichever layer it concerns.
    /// </summary>
    private void ProcessingStatusService_SemPlaneInfoChanged(object sender, PlaneStatusUpdateEventArgs e)
    {
      OnPropertyChanged(nameof(IsAnyProcessedData));
      OnPropertyChanged(nameof(IsAnyNotProcessedPlane));
    }

    /// <summary>
    /// Filters the batch of layer statuses down to the selected layer of the current project. Only
    /// a match re-announces IsTilesetBeingProcessed and recomputes the command flags.
    /// </summary>
    private void ProcessingStatusService_TileLayerProcessingChanged(object sender, IReadOnlyList<ILayerProcessingStatus> e)
    {
      if (TileLayer == null || semProjectHelper.CurrentProject == null) return;
      Guid currentProjectGuid = semProjectHelper.CurrentProject.Guid;
      Guid currentLayerGuid = TileLayer.Guid;

      if (e.FirstOrDefault(l => l.ProjectGuid == currentProjectGuid && l.LayerGuid == currentLayerGuid) != null)
      {
        OnPropertyChanged(nameof(IsTilesetBeingProcessed));
        EvaluateCommandsState();
      }
    }

    /// <summary>
    /// Whether the running job is of type SbfiJobParameters feeds CanChangeParameters; commands are
    /// re-evaluated only when this flag flips.
    /// </summary>
    private void JobDirectorService_StateChanged(object sender, JobDirectorState e)
    {
      var oldValue = IsSbfiJobRunning;
      IsSbfiJobRunning = e.AJobIsRunning && e.CurrentJob is SbfiJobParameters;

      if (oldValue != IsSbfiJobRunning)
      {
        EvaluateCommandsState();
      }
    }

    /// <summary>
    /// IsLoading and IsAvailable are read straight from the manager, so a loading change
    /// re-announces every bound property.
    /// </summary>
    private void Manager_LoadingStatusChanged(object sender, bool e)
    {
      ReadFromModel();
    }

    private void Manager_AvailabilityChanged(object sender, object e)
    {
      ReadFromModel();
    }

    /// <summary>
    /// Shared by all three commands, so any CanExecute change recomputes the activity flags.
    /// </summary>
    private void StartPauseResetCommand_CanExecuteChanged(object sender, System.EventArgs e)
    {
      EvaluateCommandsState();
    }

    /// <summary>
    /// Model property names arrive as strings. The listed ones re-announce everything via
    /// ReadFromModel, and a new SemAcquisitionParameters object also moves the plane-info
    /// subscription to its dictionary.
    /// </summary>
    protected override void OnModelChanged(string propertyName)
    {
      base.OnModelChanged(propertyName);

      switch (propertyName)
      {
        case nameof(SemAcquisitionParameters):
        {
          ReadFromModel();
          SemAcquisitionParametersChanged();
        }
          break;
        case "CurrentJobType":
        case "NumberOfEnergyLevels":
        case "UsedEnergyLevels":
        case "HasAcquiredTiles":
        case "Columns":
        case "Rows":
        case "Planes":
          ReadFromModel();
          break;
      }
    }

    /// <summary>
    /// Detaches from the previous PlaneInfos dictionary before attaching to the new one, so a
    /// replaced parameters object no longer raises updates here. A null dictionary leaves nothing
    /// attached.
    /// </summary>
    private void SemAcquisitionParametersChanged()
    {
      if (lastPlaneInfos != null)
      {
        lastPlaneInfos.ValuePropertyChanged -= PlaneInfos_ValuePropertyChanged;
      }
      lastPlaneInfos = SemAcquisitionParameters?.ProcessingParameters?.PlaneInfos;
      if (lastPlaneInfos != null)
      {
        lastPlaneInfos.ValuePropertyChanged += PlaneInfos_ValuePropertyChanged;
      }
    }

    /// <summary>
    /// Derives three mutually exclusive activity flags from which command is executing, with
    /// priority Reset over Pause over Start; for example, Reset and Start both executing yields
    /// only IsResetting. It then re-announces the status and CanChangeParameters, which read these
    /// flags.
    /// </summary>
    private void EvaluateCommandsState()
    {
      if (ResetProcessingCommand.IsExecuting)
      {
        IsResetting = true;
        IsProcessing = false;
        IsPausing = false;
      }
      else if (PauseProcessingCommand.IsExecuting)
      {
        IsPausing = true;
        IsProcessing = false;
        IsResetting = false;
      }
      else if (StartProcessingCommand.IsExecuting)
      {
        IsProcessing = true;
        IsResetting = false;
        IsPausing = false;
      }
      else
      {
        IsProcessing = false;
        IsResetting = false;
        IsPausing = false;
      }

      OnPropertyChanged(nameof(ProcessingSetupStatus));
      OnPropertyChanged(nameof(CanChangeParameters));
    }

    /// <summary>
    /// Re-announces every property that reads the model and applies two coupling rules:
    /// deconvolution forces registration on, and a multi-tile layer forces the registration
    /// transformation to None. ProjectGuid is refreshed last and falls back to Guid.Empty when no
    /// project is open.
    /// </summary>
    private void ReadFromModel()
    {
      if (PerformDeconvolution)
      {
        // De-convolved image of PS does not align properly
        PerformRegistration = true;
      }

      OnPropertyChanged(nameof(IsAvailable));
      OnPropertyChanged(nameof(IsLoading));
      OnPropertyChanged(nameof(IsTilesetBeingProcessed));
      OnPropertyChanged(nameof(ProcessAfterAcquisition));
      OnPropertyChanged(nameof(KeepIntermediateFolders));
      OnPropertyChanged(nameof(PerformRegistration));
      OnPropertyChanged(nameof(PerformDeconvolution));
      OnPropertyChanged(nameof(PerformDenoising));
      OnPropertyChanged(nameof(DenoisingMedianStrength));
      OnPropertyChanged(nameof(DenoisingGaussianBlurStDev));
      OnPropertyChanged(nameof(PerformImageNormalization));
      OnPropertyChanged(nameof(ImageNormalizationClipping));
      OnPropertyChanged(nameof(ImageRegistrationTransformation));
      OnPropertyChanged(nameof(IsEditEnabled));
      OnPropertyChanged(nameof(IsAutostartEditEnabled));
      OnPropertyChanged(nameof(IsRegistrationControllable));
      OnPropertyChanged(nameof(IsDeconvolutionVisible));
      OnPropertyChanged(nameof(IsStitchingVisible));
      OnPropertyChanged(nameof(IsBlendingOn));
      OnPropertyChanged(nameof(PreferLessExposedPixels));
      OnPropertyChanged(nameof(ProcessingSetupVisibility));
      OnPropertyChanged(nameof(IsAnyNotProcessedPlane));
      OnPropertyChanged(nameof(IsAnyProcessedData));
      OnPropertyChanged(nameof(ProcessingSetupStatus));
      OnPropertyChanged(nameof(IsProcessingSuspended));
      OnPropertyChanged(nameof(IsMultiTile));

      if (IsMultiTile)
      {
        ImageRegistrationTransformation = RegistrationTransformations.None;
      }

      OnPropertyChanged(nameof(IsMultiEnergy));
      OnPropertyChanged(nameof(CanChangeParameters));

      ProjectGuid = semProjectHelper.CurrentProject?.Guid ?? default(Guid);
    }

    /// <summary>
    /// The first matching condition wins, from service state through this view model's command
    /// flags to plane data. For example, with the service ready, nothing running, some planes
    /// processed and one plane still only Acquired, the result is PartiallyProcessed. With no
    /// processed data and no Acquired plane, it is NoData.
    /// </summary>
    public ProcessingSetupStatus ProcessingSetupStatus 
      => !IsAvailable ? ProcessingSetupStatus.PsNotAvailable 
        : IsLoading ? ProcessingSetupStatus.PsLoading 
        : IsProcessingSuspended ? ProcessingSetupStatus.Suspended 
        : IsPausing ? ProcessingSetupStatus.Pausing 
        : IsResetting ? ProcessingSetupStatus.Reseting 
        : IsTilesetBeingProcessed ? ProcessingSetupStatus.Processing 
        : IsAnyProcessedData && !IsAnyNotProcessedPlane ? ProcessingSetupStatus.AllProcessed 
        : IsAnyProcessedData && IsAnyNotProcessedPlane ? ProcessingSetupStatus.PartiallyProcessed 
        : !IsAnyNotProcessedPlane ? ProcessingSetupStatus.NoData 
        : ProcessingSetupStatus.NothingProcessed;

    /// <summary>
    /// False when the project settings or their job settings are missing.
    /// </summary>
    public bool IsProcessingSuspended => semProjectHelper.SemProjectSettings?.VsJobSettings?.IsProcessingSuspended ?? false;

    public bool IsLoading => manager.IsLoading;

    public bool IsAvailable => manager.IsAvailable;

    /// <summary>
    /// If plane is processed or sent to processing service
    /// </summary>
    public bool IsAnyProcessedData => SemAcquisitionParameters?.ProcessingParameters?.PlaneInfos?
      .Any(p => p.Value.IsBeingProcessed || p.Value.IsProcessed) == true;

    /// <summary>
    /// If plane is acquired, but it neither processed nor scheduled for processing
    /// </summary>
    public bool IsAnyNotProcessedPlane =>
      TileLayer?.HasAcquiredTiles == true
      && SemAcquisitionParameters?.ProcessingParameters?.PlaneInfos?
        .Any(p => p.Value.Status == PlaneStatus.Acquired) == true;

    /// <summary>
    /// Queries the status service on every read; false when no layer is selected or no project is
    /// open.
    /// </summary>
    public bool IsTilesetBeingProcessed =>
      TileLayer != null && semProjectHelper.CurrentProject != null && processingStatusService.IsBeingProcessed(semProjectHelper.CurrentProject.Guid, TileLayer.Guid);

    /// <summary>
    /// Hidden when nothing is selected and for parameters flagged IsMapsTileset.
    /// </summary>
    public bool ProcessingSetupVisibility => SemAcquisitionParameters != null && !SemAcquisitionParameters.IsMapsTileset;

    public IEnumerable<RegistrationTransformations> ImageRegistrationTransformationValues { get; set; }

    /// <summary>
    /// With no selection the getter reports Translation, but the setter requires
    /// SemAcquisitionParameters to be set.
    /// </summary>
    public RegistrationTransformations ImageRegistrationTransformation
    {
      get => SemAcquisitionParameters != null ? SemAcquisitionParameters.ProcessingParameters.RegistrationTransformType :
        RegistrationTransformations.Translation;
      set
      {
        SemAcquisitionParameters.ProcessingParameters.RegistrationTransformType = value;
        OnPropertyChanged(nameof(ImageRegistrationTransformation));
      }
    }

    /// <summary>
    /// Uses null-lifted comparisons: with no layer both sides are false, so the result is false,
    /// unlike IsStitchingVisible.
    /// </summary>
    public bool IsMultiTile => TileLayer?.Rows > 1 || TileLayer?.Columns > 1;

    /// <summary>
    /// Null-lifted: missing parameters or settings give false.
    /// </summary>
    public bool IsMultiEnergy => SemAcquisitionParameters?.MeaSettings?.NumberOfEnergyLevels > 1;

    /// <summary>
    /// Editable only while the parameters have no processed planes, are not being processed and
    /// have ProcessAfterAcquisition on; false with no selection.
    /// </summary>
    public bool IsEditEnabled => SemAcquisitionParameters != null &&
                                 (SemAcquisitionParameters.ProcessingParameters.HasProcessedPlanes == false &&
                                  SemAcquisitionParameters.ProcessingParameters.IsBeingProcessed == false &&
                                  SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition);

    /// <summary>
    /// Autostart can be toggled only on a selected layer with no acquired tiles, and only while
    /// Pause cannot run.
    /// </summary>
    public bool IsAutostartEditEnabled => TileLayer != null && !TileLayer.HasAcquiredTiles && !PauseProcessingCommand.CanExecute(this);

    public bool ProcessAfterAcquisition
    {
      get => SemAcquisitionParameters?.ProcessingParameters.ProcessAfterAcquisition ?? false;
      set
      {
        SemAcquisitionParameters.ProcessingParameters.ProcessAfterAcquisition = value;
        OnPropertyChanged(nameof(ProcessAfterAcquisition));
      }
    }

    public bool KeepIntermediateFolders
    {
      get => SemAcquisitionParameters?.ProcessingParameters.KeepIntermediateFolders ?? false;
      set
      {
        SemAcquisitionParameters.ProcessingParameters.KeepIntermediateFolders = value;
        OnPropertyChanged(nameof(KeepIntermediateFolders));
      }
    }

    public bool PerformDenoising
    {
      get => SemAcquisitionParameters?.ProcessingParameters.Denoising ?? false;
      set
      {
        SemAcquisitionParameters.ProcessingParameters.Denoising = value;
        OnPropertyChanged(nameof(PerformDenoising));
      }
    }

    /// <summary>
    /// Accepts 0.0 to 1.0 inclusive; any other value throws ValidationException before the model is
    /// touched.
    /// </summary>
    public double DenoisingMedianStrength
    {
      get => SemAcquisitionParameters?.ProcessingParameters.DenoisingMedianStrength ?? 0.0;
      set
      {
        if (value < 0.0 || value > 1.0)
          throw new ValidationException("Must be between 0.0 and 1.0");
        SemAcquisitionParameters.ProcessingParameters.DenoisingMedianStrength = value;
        OnPropertyChanged(nameof(DenoisingMedianStrength));
      }
    }

    /// <summary>
    /// Rejects negative values; 0.0 itself is stored.
    /// </summary>
    public double DenoisingGaussianBlurStDev
    {
      get => SemAcquisitionParameters?.ProcessingParameters.DenoisingGaussianBlurStDev ?? 0.0;
      set
      {
        if (value < 0.0)
          throw new ValidationException("Must be greater than 0");
        SemAcquisitionParameters.ProcessingParameters.DenoisingGaussianBlurStDev = value;
        OnPropertyChanged(nameof(DenoisingGaussianBlurStDev));
      }
    }

    public bool PerformImageNormalization
    {
      get => SemAcquisitionParameters?.ProcessingParameters.PerformImageNormalization ?? false;
      set
      {
        SemAcquisitionParameters.ProcessingParameters.PerformImageNormalization = value;
        OnPropertyChanged(nameof(PerformImageNormalization));
      }
    }

    /// <summary>
    /// Accepts 0.0 to 0.5 inclusive: 0.25 is stored, while 0.6 throws ValidationException before
    /// the model is touched.
    /// </summary>
    public double ImageNormalizationClipping
    {
      get => SemAcquisitionParameters?.ProcessingParameters.ImageNormalizationClipping ?? 0.0;
      set
      {
        if (value < 0.0 || value > 0.5)
          throw new ValidationException("Must be between 0 and 50");
        SemAcquisitionParameters.ProcessingParameters.ImageNormalizationClipping = value;
        OnPropertyChanged(nameof(ImageNormalizationClipping));
      }
    }

    /// <summary>
    /// Registration can be toggled unless deconvolution is both offered and on, since deconvolution
    /// forces registration on.
    /// </summary>
    public bool IsRegistrationControllable => !IsDeconvolutionVisible || !PerformDeconvolution;

    /// <summary>
    /// With no selection the getter falls back to PerformDeconvolution, which is then false. The
    /// setter ignores an unchanged value and will not turn registration off while deconvolution is
    /// on; for example, setting false with deconvolution on leaves Registration true and raises
    /// nothing.
    /// </summary>
    public bool PerformRegistration
    {
      get => SemAcquisitionParameters?.ProcessingParameters.Registration ?? PerformDeconvolution;
      set
      {
        if (SemAcquisitionParameters.ProcessingParameters.Registration != value)
        {
          if (value || !PerformDeconvolution)
          {
            SemAcquisitionParameters.ProcessingParameters.Registration = value;
            OnPropertyChanged(nameof(PerformRegistration));
          }
        }
      }
    }

    /// <summary>
    /// Deconvolution is offered only when more than one energy level is used.
    /// </summary>
    public bool IsDeconvolutionVisible => SemAcquisitionParameters != null && SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels > 1;

    /// <summary>
    /// The getter reports false whenever deconvolution is not offered, even if the stored flag is
    /// true. The setter forces registration on whenever the stored flag ends up true, including
    /// when the value did not change.
    /// </summary>
    public bool PerformDeconvolution
    {
      get => IsDeconvolutionVisible && (SemAcquisitionParameters?.ProcessingParameters.Deconvolution ?? false);
      set
      {
        if (SemAcquisitionParameters.ProcessingParameters.Deconvolution != value)
        {
          SemAcquisitionParameters.ProcessingParameters.Deconvolution = value;
          OnPropertyChanged(nameof(PerformDeconvolution));
          OnPropertyChanged(nameof(IsRegistrationControllable));
        }

        if (SemAcquisitionParameters.ProcessingParameters.Deconvolution)
        {
          // De-convolved image of PS does not align properly
          PerformRegistration = true;
        }
      }
    }

    /// <summary>
    /// With no layer selected, stitching is shown; otherwise it is shown only for layers more than
    /// one tile wide or high.
    /// </summary>
    public bool IsStitchingVisible
    {
      get
      {
        if (TileLayer == null) return true;
        return TileLayer.Rows > 1 || TileLayer.Columns > 1;
      }
    }

    public bool IsBlendingOn
    {
      get => SemAcquisitionParameters?.ProcessingParameters.Blending ?? false;
      set
      {
        SemAcquisitionParameters.ProcessingParameters.Blending = value;
        OnPropertyChanged(nameof(IsBlendingOn));
      }
    }

    public bool PreferLessExposedPixels
    {
      get => SemAcquisitionParameters?.ProcessingParameters.PreferLessExposedPixels ?? false;
      set
      {
        SemAcquisitionParameters.ProcessingParameters.PreferLessExposedPixels = value;
        OnPropertyChanged(nameof(PreferLessExposedPixels));
      }
    }

    public Guid ProjectGuid { get => Get(); private set => Set(value); }

    public bool IsSbfiJobRunning { get => Get(); private set => Set(value); }

    /// <summary>
    /// Written only by EvaluateCommandsState; after it runs, at most one of IsProcessing, IsPausing
    /// and IsResetting is true.
    /// </summary>
    public bool IsProcessing { get => Get(); private set => Set(value); }

    public bool IsPausing { get => Get(); private set => Set(value); }

    public bool IsResetting { get => Get(); private set => Set(value); }

    /// <summary>
    /// Parameters stay editable only when the service is available and not loading, no command is
    /// pausing or resetting, no SbfiJobParameters job is running, the layer is not being processed,
    /// and no plane is processed or sent for processing.
    /// </summary>
    public bool CanChangeParameters => !IsResetting && !IsPausing && !IsSbfiJobRunning && !IsAnyProcessedData && !IsLoading && IsAvailable && !IsTilesetBeingProcessed;

    public IMapsAsyncCommand StartProcessingCommand { get; }

    public IMapsAsyncCommand PauseProcessingCommand { get; }

    public IMapsAsyncCommand ResetProcessingCommand { get; }

    /// <summary>
    /// Awaits until the processing service finishes processing all the planes concerning the acquisition in SemAcquisitionParameters
    /// or the tile was/is not being processed at all.
    /// </summary>
    public async Task AwaitPsFinishedProcessingAsync(Guid projectGuid, Guid tileLayerGuid)
    {
      // The handler is attached before the service is queried, so a status change between the
      // query and the await is not lost. The task completes on an event reporting this layer as
      // not being processed, or immediately when the query says it is idle. There is no timeout or
      // cancellation.
      var pss = processingStatusService;
      var tcs = new TaskCompletionSource<object>();
      void Handle(object sender, IReadOnlyList<ILayerProcessingStatus> e)
      {
        var status = e.FirstOrDefault(l => l.ProjectGuid == projectGuid && l.LayerGuid == tileLayerGuid);
        if (status != null && !status.IsBeingProcessed)
          tcs.TrySetResult(null);
      }

      pss.TileLayerProcessingChanged += Handle;

      if (!await pss.IsBeingProcessedAsync(projectGuid, tileLayerGuid))
        tcs.TrySetResult(null);

      await tcs.Task;

      pss.TileLayerProcessingChanged -= Handle;
    }

    public async Task AwaitAllPlaneInfosSetAs(bool processed, ITileLayer tileLayer, ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo> planeInfos,
      CancellationToken cancellationToken, uint? planesCount = null)
    {
      if (planeInfos == null)
        return; // nothing to track

      // The expected number of distinct planes. When planesCount is given, planesBackup also
      // serves as the upper plane index in Query.
      uint planes = planesCount ?? tileLayer.Planes;
      bool trackNewPlanes = !planesCount.HasValue;
      var planesBackup = planes;

      var pss = processingStatusService;
      var planesLock = new object();

      var tcs = new TaskCompletionSource<object>();
      // Cancellation completes the wait normally instead of throwing. A token that is already
      // cancelled returns here, before any handler is attached.
      cancellationToken.Register(() => tcs.TrySetResult(null));
      if (cancellationToken.IsCancellationRequested)
        return;

      if (trackNewPlanes && tileLayer != null)
      {
        tileLayer.PropertyChanged += Tl_PropertyChanged;
      }

      pss.SemPlaneInfoChanged += Pss_SemPlaneInfoChanged;

      // First compares the number of distinct plane indices in [FirstPlaneIndex, max] with the
      // expected count and returns, waiting for the next event, on a mismatch; for example,
      // FirstPlaneIndex 3 and 4 planes gives max 6, so indices 3 to 6 must all be present. Then
      // every entry must be deleted, or lie in range with the wanted state.
      void Query()
      {
        // A layer with no acquired tiles has nothing to wait for, so the wait ends.
        if (!tileLayer.HasAcquiredTiles)
        {
          tcs.TrySetResult(null);
          return;
        }

        bool planesAreProcessed;

        // The lock keeps planes from changing between the count check and the state check, since
        // Tl_PropertyChanged writes it under the same lock.
        lock (planesLock)
        {
          // check number of planes
          int min = tileLayer.FirstPlaneIndex;
          long max = trackNewPlanes ? tileLayer.FirstPlaneIndex + tileLayer.Planes - 1 : planesBackup;

          if (planeInfos.Where(p => p.Value.PlaneIndex >= min && p.Value.PlaneIndex <= max).Select(p => p.Value.PlaneIndex).Distinct().Count() != planes) //expected planes
            return;

          planesAreProcessed = processed
            ? planeInfos.All(p => p.Value.IsDeleted || p.Value.PlaneIndex >= min && p.Value.PlaneIndex <= max && p.Value.IsProcessed)
            : planeInfos.All(p => p.Value.IsDeleted || p.Value.PlaneIndex >= min && p.Value.PlaneIndex <= max && !p.Value.IsBeingProcessed && !p.Value.IsProcessed);
        }

        if (planesAreProcessed)
          tcs.TrySetResult(null);
      }

      // Runs on every plane status update from the service, whichever layer it concerns.
      void Pss_SemPlaneInfoChanged(object sender, PlaneStatusUpdateEventArgs e)
      {
        Query();
      }

      // Only changes to Planes matter; the new count takes effect on the next Query, not
      // immediately.
      void Tl_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        if (e.PropertyName == nameof(ITileLayer.Planes))
        {
          lock (planesLock)
          {
            planes = tileLayer.Planes;
          }
        }
      }

      // The initial check covers a state that was already reached before any event arrives.
      Query();

      await tcs.Task;

      // Handlers are detached under the same conditions under which they were attached.
      if (trackNewPlanes)
      {
        if (tileLayer != null)
        {
          tileLayer.PropertyChanged -= Tl_PropertyChanged;
        }
      }

      pss.SemPlaneInfoChanged -= Pss_SemPlaneInfoChanged;
    }

    /// <summary>
    /// Any property change on any plane entry re-announces the aggregate plane flags and the status
    /// derived from them.
    /// </summary>
    private void PlaneInfos_ValuePropertyChanged(object sender, (ISemPlaneInfo, string) e)
    {
      OnPropertyChanged(nameof(IsAnyNotProcessedPlane));
      OnPropertyChanged(nameof(IsAnyProcessedData));
      OnPropertyChanged(nameof(ProcessingSetupStatus));
    }
  }
}
