/*
 * Toolbar view model built on MicroscopeActionsViewModel. It offers a beam selector and a command
 * that opens the Z-stack. The constructor takes the available beams from the microscope manager,
 * falling back to a single External entry, and selects the first one. It also subscribes to layer
 * selection and beam type changes. UpdateState recomputes whether the beam choice can be changed
 * and refreshes the command's can-execute state. Setting CurrentBeam pushes the choice to the
 * microscope when it is connected.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Rendario.Applications.Perseus.Plugin.SEM.Manager;

    using global::Plugin.SEM.Interfaces;

    using Maps.LoggingService;
    using Maps.Plugins.Interfaces.Services;
    using Maps.Plugins.ViewModels;

    using Rendario.Common.Metadata;
    using Maps.Plugins.Interfaces;

    /// <summary>
    /// ViewModel for the embeddable toolbar.
    /// </summary>
    public class ToolbarViewModel : MicroscopeActionsViewModel
    {
        #region Fields

        /// <summary>
        /// Backing flag only; the public getter also requires IsMicroscopeAvailable.
        /// </summary>
        private bool currentBeamVisible;

        private bool currentBeamEnabled;

        private Rendario.Common.Metadata.BeamType currentBeam;

        private ReadOnlyCollection<Rendario.Common.Metadata.BeamType> availableBeams;
        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ToolbarViewModel" /> class.
        /// </summary>
        /// <param name="services">Services.</param>
        /// <param name="microscopeManager">Microscope Manager.</param>
        /// <param name="navCamManager">The nav cam manager.</param>
        /// <param name="appSettingsService">Application settings service.</param>
        /// <seealso cref="ServiceLocator" />
        /// <seealso cref="SemMicroscopeManager" />
        /// <seealso cref="SemSettingsService" />
        /// <seealso cref="ISelectionService"/>
        public ToolbarViewModel(
            IServiceLocator services,
            ISemMicroscopeManager microscopeManager,
            SemNavCamManager navCamManager,
            ISemSettingsService appSettingsService,
            ISelectionService selectionService,
            IZStackBrowserService zStackService)
            : base(services, microscopeManager, navCamManager, appSettingsService)
        {
            // A change of current layer can change whether the Z-stack command may run, so it is
            // re-evaluated.
            selectionService.CurrentLayerChanged += this.SelectionService_CurrentLayerChanged;
            this.AvailableBeams = this.microscopeManager != null
                                  ? this.microscopeManager.AvailableBeams
                                  : new ReadOnlyCollection<BeamType>(new List<BeamType>());

            if (this.AvailableBeams.Count == 0)
            {
                // Written to the backing field, so no PropertyChanged is raised. It guarantees
                // that AvailableBeams[0] below exists. For example, with no manager the list is
                // empty, becomes [External], and the enabled and visible flags both come out
                // false.
                this.availableBeams = new List<BeamType>() { BeamType.External }.AsReadOnly();
            }

            // If this beam differs from the field's default value and the microscope is connected,
            // the setter also writes it to the microscope.
            this.CurrentBeam = this.AvailableBeams[0];
            // With one beam there is nothing to choose, so the selector is disabled and hidden.
            // UpdateState later refines the enabled flag.
            this.CurrentBeamEnabled = this.AvailableBeams.Count > 1;
            this.CurrentBeamVisible = this.AvailableBeams.Count > 1;

            if (this.microscopeManager != null)
            {
                // Keeps CurrentBeam in step with the microscope. The setter then writes that same
                // value back to the manager when connected.
                this.microscopeManager.CurrentBeamTypeChanged += this.semMicroscopeManager_CurrentBeamTypeChanged;
            }

            this.ZStackOpenCommand = new MapsCommand(
                unused => { zStackService.RequestOpenZStack(); },
                () =>
                {
                    return zStackService.IsTileLayerZStack( selectionService.CurrentLayer as ITileLayer);
                },
                nameof(this.ZStackOpenCommand));

            // Runs once the command exists, so the initial state includes its can-execute refresh.
            this.UpdateState();
        }

        #endregion

        protected sealed override void UpdateState()
        {
            // Base state is updated first; this override then adds the toolbar's own flags.
            base.UpdateState();

            // Any exception is logged rather than propagated to the caller.
            try
            {
                var isChamberPresent = this.microscopeManager != null
                                       && this.microscopeManager.IsConnected;
                var busy = this.systemLockService.IsLocked;

                // For example, connected, not locked and two beams gives true. With one beam it is
                // always false, whatever the lock state.
                this.CurrentBeamEnabled =
                    isChamberPresent
                    && !busy 
                    && this.AvailableBeams != null
                    && this.AvailableBeams.Count > 1;
                // The null-conditional lets UpdateState run before the constructor has assigned
                // the command.
                this.ZStackOpenCommand?.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error updating toolbar state", ex);
            }
        }

        private void semMicroscopeManager_CurrentBeamTypeChanged(object sender, EventArgs e)
        {
            this.CurrentBeam = this.microscopeManager.CurrentBeamType;
        }

        #region Properties

        public SbfiToggleViewModel SbfiToggleViewModel { get; set; }


        /// <summary>Gets a value indicating whether the hardware is available.</summary>
        /// <value>True if the hardware is available, false if not</value>
        public bool IsMicroscopeAvailable => (SemMicroscopeManager.Online) && SDB.IsMicroscopeAvailable();


        /// <summary>Gets or sets a value indicating whether the current beam choice is visible.</summary>
        /// <value>True if the current beam visible, false if not.</value>
        public bool CurrentBeamVisible
        {
            // Reads false whenever the hardware is unavailable, whatever the flag holds.
            // Availability changes alone raise no notification here.
            get => this.IsMicroscopeAvailable && this.currentBeamVisible;

            set
            {
                if (this.currentBeamVisible != value)
                {
                    this.currentBeamVisible = value;
                    this.OnPropertyChanged(nameof(this.CurrentBeamVisible));
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether the current beam is enabled.</summary>
        /// <value>True if the current beam is enabled, false if not.</value>
        public bool CurrentBeamEnabled
        {
            get => this.currentBeamEnabled;
            set

            {
                if (this.currentBeamEnabled != value)
                {
                    this.currentBeamEnabled = value;
                    this.OnPropertyChanged(nameof(this.CurrentBeamEnabled));
                }
            }
        }


        /// <summary>
        /// Gets or sets the CurrentBeam.
        /// </summary>
        public Rendario.Common.Metadata.BeamType CurrentBeam
        {
            get
            {
                return this.currentBeam;
            }

            set
            {
                if (this.currentBeam != value)
                {
                    this.currentBeam = value;

                    // When disconnected, the choice is only stored locally and is not sent to the
                    // microscope.
                    if (this.microscopeManager != null && this.microscopeManager.IsConnected)
                    {
                        this.microscopeManager.CurrentBeamType = this.currentBeam;
                    }

                    this.OnPropertyChanged(nameof(this.CurrentBeam));
                }
            }
        }

        /// <summary>
        /// Gets or sets the AvailableBeams.
        /// </summary>
        public ReadOnlyCollection<Rendario.Common.Metadata.BeamType> AvailableBeams
        {
            get
            {
                return this.availableBeams;
            }

            set
            {
                // Reference comparison: replacing the list with an equal but different instance
                // still notifies.
                if (this.availableBeams != value)
                {
                    this.availableBeams = value;
                    this.OnPropertyChanged(nameof(this.AvailableBeams));
                }
            }
        }

        /// <summary>
        /// Gets the command that opens the Z-stack.
        /// </summary>
        public IMapsCommand ZStackOpenCommand
        {
            get;
        }

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            // Re-evaluates the command's can-execute predicate against the newly selected layer.
            this.ZStackOpenCommand.RaiseCanExecuteChanged();
        }
        #endregion
    }
}
