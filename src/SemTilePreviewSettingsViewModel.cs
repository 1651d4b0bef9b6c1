/*
 * Settings page for tile preview imaging, holding one SemImageGrabSettingsViewModel for the ion
 * beam and one for the electron beam. Both are built from the matching entries in the settings
 * service's PreviewSettings. They are rebuilt whenever the service reports PreviewSettings changed
 * or ImportSettings is called. Each child's ImageGrabSettingsChanged is forwarded as
 * AreSettingsChanged, and IsValid and IsDirty combine both children. Apply saves both children
 * while the service handler is detached.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    #region Usings

    using System;
    using System.Linq;

    using global::Plugin.SEM.Infrastructure.Shared;
    using global::Plugin.SEM.Interfaces;

    using Maps.Plugins.Interfaces;
    using Maps.Plugins.ViewModels.Interfaces;

    #endregion

    /// <summary>
    /// TilePreview proeprties viewmodel.
    /// </summary>
    public class SemTilePreviewSettingsViewModel : BindableBase, ISettings
    {
        #region Constants and Fields

        private readonly ISemMicroscopeManager semMicroscopeManager;

        private readonly ISemSettingsService semAppSettingsService;

        private SemImageGrabSettingsViewModel ionBeamSettings;

        private SemImageGrabSettingsViewModel electronBeamSettings;

        #endregion

        #region Events

        /// <summary>
        ///  Event indicating that the AreSettingsChanged has been changed.
        /// </summary>
        public event EventHandler AreSettingsChanged;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SemTilePreviewSettingsViewModel"/> class.
        /// </summary>
        /// <param name="semMicroscopeManager">
        /// Manager  object giving access to the SEM microscope.
        /// </param>
        /// <param name="semAppSettingsService">Service object giving access to application settings.</param>
        public SemTilePreviewSettingsViewModel(ISemMicroscopeManager semMicroscopeManager, ISemSettingsService semAppSettingsService)
        {
            this.semMicroscopeManager = semMicroscopeManager;
            this.semAppSettingsService = semAppSettingsService;
            // The service handler is attached before the first build, so a PreviewSettings change
            // during construction also triggers a rebuild.
            semAppSettingsService.PropertyChanged += this.Settings_PropertyChanged;
            this.InitializeBeamSettings();
        }

        /// <summary>
        /// First throws InvalidOperationException if PreviewSettings has no entry for a beam type.
        /// Each call creates new child instances, so the property setters always swap them and
        /// rewire events.
        /// </summary>
        private void InitializeBeamSettings()
        {
            this.IonBeamSettings = new SemImageGrabSettingsViewModel(
                this.semAppSettingsService.Settings.PreviewSettings.First(x => x.BeamType == Rendario.Common.Metadata.BeamType.Ion),
                this.semMicroscopeManager);
            this.ElectronBeamSettings = new SemImageGrabSettingsViewModel(
                this.semAppSettingsService.Settings.PreviewSettings.First(x => x.BeamType == Rendario.Common.Metadata.BeamType.Electron),
                this.semMicroscopeManager);
        }

        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change named PreviewSettings triggers a rebuild. Other settings changes leave
            // the children untouched.
            if (e.PropertyName == nameof(this.semAppSettingsService.Settings.PreviewSettings))
            {
                this.InitializeBeamSettings();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raised by whichever child is currently assigned. The setters move this subscription when
        /// a child is replaced.
        /// </summary>
        private void TilePreview_ImageGrabSettingsChanged(object sender, EventArgs e)
        {
            this.OnImageGrabSettingsChanged();
        }

        /// <summary>
        /// Gets or sets the Ion Beam imaging settings.
        /// </summary>
        public SemImageGrabSettingsViewModel IonBeamSettings
        {
            get
            {
                return this.ionBeamSettings;
            }

            private set
            {
                // Reference comparison: a freshly built child always counts as a change.
                if (this.ionBeamSettings != value)
                {
                    // The old child is unhooked first, so a replaced instance can no longer raise
                    // AreSettingsChanged.
                    if (this.ionBeamSettings != null)
                    {
                        this.ionBeamSettings.ImageGrabSettingsChanged -= this.TilePreview_ImageGrabSettingsChanged;
                    }

                    this.ionBeamSettings = value;

                    if (this.ionBeamSettings != null)
                    {
                        this.ionBeamSettings.ImageGrabSettingsChanged += this.TilePreview_ImageGrabSettingsChanged;
                    }

                    // IsValid and IsDirty are computed from the children, so they are re-raised
                    // whenever a child is replaced.
                    this.OnPropertyChanged(nameof(this.IonBeamSettings));
                    this.OnPropertyChanged(nameof(this.IsValid));
                    this.OnPropertyChanged(nameof(this.IsDirty));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Electron Beam imaging settings.
        /// </summary>
        public SemImageGrabSettingsViewModel ElectronBeamSettings
        {
            get
            {
                return this.electronBeamSettings;
            }

            private set
            {
                // Same swap-and-rewire sequence as IonBeamSettings.
                if (this.electronBeamSettings != value)
                {
                    if (this.electronBeamSettings != null)
                    {
                        this.electronBeamSettings.ImageGrabSettingsChanged -= this.TilePreview_ImageGrabSettingsChanged;
                    }

                    this.electronBeamSettings = value;

                    if (this.electronBeamSettings != null)
                    {
                        this.electronBeamSettings.ImageGrabSettingsChanged += this.TilePreview_ImageGrabSettingsChanged;
                    }

                    this.OnPropertyChanged(nameof(this.ElectronBeamSettings));
                    this.OnPropertyChanged(nameof(this.IsValid));
                    this.OnPropertyChanged(nameof(this.IsDirty));
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets IsValid.
        /// </summary>
        /// <value>True is the current values are valid; otherwise false</value>
        public bool IsValid => this.IonBeamSettings.IsValid && this.ElectronBeamSettings.IsValid;

        /// <summary>
        /// Gets IsDirty.
        /// </summary>
        /// <value>True is IsDirty is true, otherwise false</value>
        public bool IsDirty =>
            (this.ElectronBeamSettings.IsDirty && this.ElectronBeamSettings.IsValid)
            || (this.IonBeamSettings.IsDirty && this.IonBeamSettings.IsValid);

        /// <summary>
        /// Applies the settings.
        /// </summary>
        /// <returns>
        /// true when the validation succeeds false otherwise
        /// </returns>
        public ApplySettingsResult Apply()
        {
            // The handler is detached during saving. A PreviewSettings change raised by the
            // service while saving therefore cannot rebuild the children mid-save.
            this.semAppSettingsService.PropertyChanged -= this.Settings_PropertyChanged;
            this.IonBeamSettings.SaveSettings();
            this.ElectronBeamSettings.SaveSettings();
            this.semAppSettingsService.PropertyChanged += this.Settings_PropertyChanged;

            // Success is returned unconditionally; IsValid is not consulted here.
            return ApplySettingsResult.Success;
        }

        /// <summary>
        /// Imports the settings.
        /// </summary>
        public void ImportSettings()
        {
            // New child instances are built from the service's current settings, so unsaved edits
            // in the old children are dropped.
            this.InitializeBeamSettings();
        }

        /// <summary>
        /// Refreshes the settings.
        /// </summary>
        public void RefreshSettings()
        {
        }

        private void OnImageGrabSettingsChanged()
        {
            // The null-conditional invoke makes this a no-op when nothing is subscribed.
            this.AreSettingsChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
