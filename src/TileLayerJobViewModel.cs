namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    using Rendario.Applications.Perseus.Base.Types;

    using global::Plugin.SEM.Infrastructure.Shared;
    using global::Plugin.SEM.Interfaces;

    using Maps.Common.PerseusBase;
    using Maps.Plugins.Interfaces;
    using Maps.Plugins.Interfaces.Logging;
    using Maps.Plugins.ViewModels;

    /// <inheritdoc />
    public class TileLayerJobViewModel : DisposableBinadbleBase, ILayerDependant
    {
        /// <summary>
        /// Assumed non-null: event registration, the reorder commands and GetCurrentLayerName all
        /// dereference it, even though some getters check it for null.
        /// </summary>
        private readonly ISemTilelayerAcquisitionJobParameters jobParameters;

        private readonly ISemTileLayerListService tileLayerListService;

        private readonly IJobAcquisitionSelectionService acquisitionSelectionService;

        /// <summary>
        /// Gets the JobParameters.
        /// </summary>
        /// <value>
        /// JobParameters.
        /// </value>
        public ISemTilelayerAcquisitionJobParameters JobParameters
        {
            get
            {
                return this.jobParameters;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TileLayerJobViewModel"/> class.
        /// </summary>
        /// <param name="jobParameters">ISemTilelayerAcquisitionJobParameters object.</param>
        /// <param name="tileLayerListService">ISemTileLayerListService service.</param>
        /// <param name="acquisitionSelectionService">The acquisition selection service.</param>
        public TileLayerJobViewModel(
            ISemTilelayerAcquisitionJobParameters jobParameters,
            ISemTileLayerListService tileLayerListService,
            IJobAcquisitionSelectionService acquisitionSelectionService)
        {
            this.jobParameters = jobParameters;
            this.tileLayerListService = tileLayerListService;
            this.acquisitionSelectionService = acquisitionSelectionService;

            // Uses strong handlers on the job, which must be removed by Dispose. The selection
            // service uses a weak handler, so it does not keep this view model alive.
            this.RegisterJobEvents();

            this.InitCommands();
        }

        /// <summary>
        /// Any tile layer's flag change raises this, so the property is re-read rather than
        /// compared against e.
        /// </summary>
        private void AcquisitionSelectionService_CheckedForAcquisitionChanged(object sender, EventArgs<ITileLayer> e)
        {
            this.OnPropertyChanged(nameof(this.IsPlannedForAcquisition));
        }

        private void Job_DisplayNameChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.DisplayName));
        }

        /// <summary>
        /// Gets DisplayName.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.jobParameters != null)
                {
                    return this.jobParameters.DisplayName;
                }

                return "Tileset XYZ";
            }
        }

        /// <summary>
        /// Gets Progress.
        /// </summary>
        public string Progress
        {
            get
            {
                if (this.jobParameters != null)
                {
                    return $"{this.jobParameters.Progress} %";
                }

                return "0 %";
            }
        }

        /// <inheritdoc />
        public bool IsRunning => true;

        /// <summary>
        /// Gets a value indicating whether [bring forward enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [bring forward enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool BringForwardEnabled
        {
            get
            {
                // If the job is not in the list, IndexOf returns -1, so both the forward and the
                // back flags read as enabled.
                return this.tileLayerListService.SbfiModeTilesetsParameters.IndexOf(this.JobParameters) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [bring back enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [bring back enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool BringBackEnabled
        {
            get
            {
                // Example: with 3 jobs, the job at index 2 has this flag false and the job at
                // index 0 has BringForwardEnabled false.
                return this.tileLayerListService.SbfiModeTilesetsParameters.IndexOf(this.JobParameters)
                       != this.tileLayerListService.SbfiModeTilesetsParameters.Count - 1;
            }
        }
        #region Command Methods

        /// <summary>
        /// Gets the bring forward command.
        /// </summary>
        /// <value>
        /// BringForwardCommand.
        /// </value>
        public ICommand BringForwardCommand { get; private set; }

        /// <summary>
        /// Gets the bring to front command.
        /// </summary>
        /// <value>
        /// BringToFrontCommand.
        /// </value>
        public ICommand BringToFrontCommand { get; private set; }

        /// <summary>
        /// Gets the send back command.
        /// </summary>
        /// <value>
        /// SendBackCommand.
        /// </value>
        public ICommand SendBackCommand { get; private set; }

        /// <summary>
        /// Gets the send to back command.
        /// </summary>
        /// <value>
        /// SendToBackCommand.
        /// </value>
        public ICommand SendToBackCommand { get; private set; }

        /// <summary>
        /// Gets the send to position command.
        /// </summary>
        /// <value>
        /// SendToPositionCommand.
        /// </value>
        public ICommand SendToPositionCommand { get; private set; }

        private void InitCommands()
        {
            this.BringForwardCommand = new MapsCommand(_ => { this.BringForwardCommandExecute(); }, nameof(this.BringForwardCommand), false);

            this.BringToFrontCommand = new MapsCommand(_ => { this.BringToFrontCommandExecute(); }, nameof(this.BringToFrontCommand), false);

            this.SendBackCommand = new MapsCommand(_ => { this.SendBackCommandExecute(); }, nameof(this.SendBackCommand), false);

            this.SendToBackCommand = new MapsCommand(_ => { this.SendToBackCommandExecute(); }, nameof(this.SendToBackCommand), false);

            // The command parameter is unboxed straight to int, so anything other than a boxed
            // int, including null, throws InvalidCastException.
            this.SendToPositionCommand = new MapsCommand(
                position => { this.SendToPositionCommandExecute((int)position); },
                nameof(this.SendToPositionCommand),
                false);
        }

        private void BringForwardCommandExecute()
        {
            // A delta of -1 moves the job one place toward index 0, the front. Only this item's
            // flags are raised, so the neighbouring rows' enabled flags are not refreshed here.
            this.tileLayerListService.MoveTilelayerJobInList(this.JobParameters, -1);
            Maps.LoggingService.Log.Trace(this, "Send forward .." + this.JobParameters.DisplayName);
            this.OnPropertyChanged(nameof(this.BringForwardEnabled));
            this.OnPropertyChanged(nameof(this.BringBackEnabled));
        }

        private void BringToFrontCommandExecute()
        {
            this.tileLayerListService.MoveTilelayerJobToIndex(this.JobParameters, 0);
            Maps.LoggingService.Log.Trace(this, "Send forward .." + this.JobParameters.DisplayName);
            this.OnPropertyChanged(nameof(this.BringForwardEnabled));
            this.OnPropertyChanged(nameof(this.BringBackEnabled));
        }

        private void SendBackCommandExecute()
        {
            this.tileLayerListService.MoveTilelayerJobInList(this.JobParameters, 1);
            Maps.LoggingService.Log.Trace(this, "Send back .." + this.JobParameters.DisplayName);
            this.OnPropertyChanged(nameof(this.BringBackEnabled));
            this.OnPropertyChanged(nameof(this.BringForwardEnabled));
        }

        private void SendToBackCommandExecute()
        {
            // Moving to Count - 1 puts the job last. On an empty list the target would be -1.
            this.tileLayerListService.MoveTilelayerJobToIndex(
                this.JobParameters,
                this.tileLayerListService.SbfiModeTilesetsParameters.Count - 1);
            Maps.LoggingService.Log.Trace(this, "Send back .." + this.JobParameters.DisplayName);
            this.OnPropertyChanged(nameof(this.BringBackEnabled));
            this.OnPropertyChanged(nameof(this.BringForwardEnabled));
        }

        private void SendToPositionCommandExecute(int position)
        {
            this.tileLayerListService.MoveTilelayerJobToIndex(this.JobParameters, position);
            Maps.LoggingService.Log.Trace(this, $"Send to position {position} ..{this.JobParameters.DisplayName}");
            this.OnPropertyChanged(nameof(this.BringForwardEnabled));
            this.OnPropertyChanged(nameof(this.BringBackEnabled));
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether this instance is planned for acquisition.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is planned for acquisition; otherwise, <c>false</c>.
        /// </value>
        public bool IsPlannedForAcquisition
        {
            get
            {
                // The flag is kept by the selection service per tile layer guid, not on this view
                // model, so several view models of the same layer share it.
                return this.acquisitionSelectionService.GetFlag_IsPlannedForAcquisition(
                    this.JobParameters.TileLayerGuid);
            }

            set
            {
                this.acquisitionSelectionService.SetFlag_IsPlannedForAcquisition(
                    this.JobParameters.TileLayerGuid,
                    value);
                // Raised here as well as through CheckedForAcquisitionChanged, because that event
                // may not fire when a value is set again.
                this.OnPropertyChanged(nameof(this.IsPlannedForAcquisition));
            }
        }

        /// <summary>
        /// Gets the CurrentProgress.
        /// </summary>
        /// <value>
        /// The CurrentProgress.
        /// </value>
        public double CurrentProgress
        {
            get
            {
                if (this.jobParameters != null)
                {
                    return this.jobParameters.Progress;
                }

                return 0;
            }
        }

        #region Overrides of DisposableBindableBase

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // Only the managed event handlers are removed. Because jobParameters is
                // dereferenced, a null job throws here too.
                this.UnregisterJobEvents();
            }

            base.OnDispose(disposing);
        }
        #endregion

        private void UnregisterJobEvents()
        {
            this.jobParameters.DisplayNameChanged -= this.Job_DisplayNameChanged;
            this.jobParameters.PropertyChanged -= this.JobParameters_PropertyChanged;
            WeakEventManager<IJobAcquisitionSelectionService, EventArgs<ITileLayer>>.RemoveHandler(
                this.acquisitionSelectionService,
                nameof(IJobAcquisitionSelectionService.CheckedForAcquisitionChanged),
                this.AcquisitionSelectionService_CheckedForAcquisitionChanged);
        }

        private void RegisterJobEvents()
        {
            this.jobParameters.DisplayNameChanged += this.Job_DisplayNameChanged;
            this.jobParameters.PropertyChanged += this.JobParameters_PropertyChanged;
            WeakEventManager<IJobAcquisitionSelectionService, EventArgs<ITileLayer>>.AddHandler(
                this.acquisitionSelectionService,
                nameof(IJobAcquisitionSelectionService.CheckedForAcquisitionChanged),
                this.AcquisitionSelectionService_CheckedForAcquisitionChanged);
        }

        private void JobParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Progress drives both the numeric CurrentProgress and the formatted text, for example
            // 40 becomes "40 %".
            if (e.PropertyName == nameof(this.jobParameters.Progress))
            {
                this.OnPropertyChanged(nameof(this.CurrentProgress));
                this.OnPropertyChanged(nameof(this.Progress));
            }
        }

        /// <inheritdoc />
        public string GetCurrentLayerName()
        {
            return this.jobParameters.DisplayName;
        }
    }
}
