/*
 * View model for one quad display. It exposes whether the quad is enabled, whether a detector is
 * stored on its quad definition, that detector's display text, and whether the stored detector is
 * unavailable on the connected microscope. Changes to the quad definition, to the acquisition
 * parameters and to the microscope connection all arrive as events. Each handler re-raises the
 * derived properties or re-runs CheckDetector so the flags stay current. Dispose removes all three
 * subscriptions.
 */
using System;
using System.ComponentModel;

using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.Manager.Helpers;

using global::Plugin.SEM.Interfaces;

using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;

using Detector = Rendario.Applications.SAL.Detector;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// SemQuadViewModel class.
    /// </summary>
    public class SemQuadViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        private IQuadDefinition quadDef;

        private ISemAcquisitionParameters xtAcquisitionParameters;

        private ISemMicroscopeManager semMicroscopeManager;

        private IDispatcherService dispatcherService;

        private bool disposed;

        /// <summary>
        /// DetectorText returns this text unchanged whenever the quad definition holds no detector.
        /// </summary>
        private const string detectorTextDefault = "QuadSettingsView.StoreDetector";

        /// <summary>
        /// Starts true, but the constructor's CheckDetector call always replaces it before any
        /// binding can read it.
        /// </summary>
        private bool detectorNotAvailable = true;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SemQuadViewModel"/> class.
        /// </summary>
        public SemQuadViewModel(
            ISemMicroscopeManager semMicroscopeManager,
            IQuadDefinition quadDef,
            ISemAcquisitionParameters xtAcquisitionParameters,
            IDispatcherService dispatcherService)
        {
            this.semMicroscopeManager = semMicroscopeManager;
            this.quadDef = quadDef;
            this.xtAcquisitionParameters = xtAcquisitionParameters;
            this.dispatcherService = dispatcherService;

            // Handlers are attached before the connection state is read, so a connection change
            // raised during construction is not lost.
            this.xtAcquisitionParameters.PropertyChanged += this.XtAcquisitionParameters_PropertyChanged;
            if (quadDef != null)
            {
                this.quadDef.PropertyChanged += this.QuadDef_PropertyChanged;
            }

            if (semMicroscopeManager != null)
            {
                this.semMicroscopeManager.IsConnectedChanged += this.SemMicroscopeManager_IsConnectedChanged;
                // Only the starting value is taken here; later values come from
                // SemMicroscopeManager_IsConnectedChanged on the dispatcher.
                this.MicroscopeIsConnected = this.semMicroscopeManager.IsConnected;
            }
            else
            {
                this.MicroscopeIsConnected = false;
            }
            // Runs last because CheckDetector reads MicroscopeIsConnected, which must already be
            // set.
            this.CheckDetector();
        }

        private void QuadDef_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // DetectorText and DetectorChecked both come from quadDef.Detector, so any change on
            // the definition re-raises them.
            this.OnPropertyChanged(nameof(this.DetectorText));
            this.OnPropertyChanged(nameof(this.DetectorChecked));

            // Enabled is forwarded for every other property name. A change named Enabled is not
            // forwarded here and relies on the Enabled setter raising it.
            if (!e.PropertyName.Equals(nameof(this.Enabled)))
            {
                this.OnPropertyChanged(nameof(this.Enabled));
            }

            // The stored detector or the enabled flag may have changed, so availability is
            // computed again.
            this.CheckDetector();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether MicroscopeIsConnected.
        /// </summary>
        public bool MicroscopeIsConnected { get; private set; }

        /// <summary>
        /// Asks the microscope for detector settings for the current beam type and this quad's
        /// index. It returns null when there is no manager or it is disconnected. DetectorChecked
        /// uses the result to fill the quad definition.
        /// </summary>
        private Detector ReadDetectorSettings()
        {
            Detector findDetector = null;

            // Reads the manager's live IsConnected rather than the cached MicroscopeIsConnected.
            if ((this.semMicroscopeManager != null) && this.semMicroscopeManager.IsConnected)
            {
                findDetector = this.semMicroscopeManager.Imaging.GetDetectorSettings(
                    this.xtAcquisitionParameters.BeamType,
                    this.quadDef.QuadIndex);
            }

            return findDetector;
        }

        private void CheckDetector()
        {
            // The flag can be true only when the microscope is connected, the quad is enabled and
            // a detector is stored, and DetectorHelper then reports that detector unavailable for
            // the current beam type. In every other case it is false, so nothing is flagged.
            if (this.MicroscopeIsConnected && this.quadDef.Enabled && this.quadDef.Detector != null)
            {
                this.DetectorNotAvailable = !DetectorHelper.CheckDetectorAvailability(
                    this.semMicroscopeManager,
                    this.xtAcquisitionParameters.BeamType,
                    this.quadDef.Detector,
                    true,
                    false);
            }
            else
            {
                this.DetectorNotAvailable = false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Interface Method. Disposes the object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call returns here. The flag is set before unsubscribing, and all
            // handlers are removed whatever the disposing argument is.
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;

            if (this.quadDef != null)
            {
                this.quadDef.PropertyChanged -= this.QuadDef_PropertyChanged;
            }

            if (this.xtAcquisitionParameters != null)
            {
                this.xtAcquisitionParameters.PropertyChanged -= this.XtAcquisitionParameters_PropertyChanged;
            }

            if (this.semMicroscopeManager != null)
            {
                this.semMicroscopeManager.IsConnectedChanged -= this.SemMicroscopeManager_IsConnectedChanged;
            }
        }

        private void XtAcquisitionParameters_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            // Only a BeamType change on an enabled quad triggers a detector read. Other parameter
            // changes are ignored.
            if (e.PropertyName == nameof(this.xtAcquisitionParameters.BeamType) && this.Enabled)
            {
                this.ReadDetectorSettings();
            }
        }

        private void SemMicroscopeManager_IsConnectedChanged(object sender, EventArgs e)
        {
            // IsConnectedChanged may be raised off the UI thread, so the update is marshalled. The
            // detector's availability is checked again for the new connection.
            this.dispatcherService.BeginInvoke(() =>
                {
                    // The connection state is read again inside the callback, so the value
                    // reflects the state when the UI thread runs it, not when the event fired.
                    this.MicroscopeIsConnected = this.semMicroscopeManager != null && this.semMicroscopeManager.IsConnected;
                    // The MicroscopeIsConnected setter raises nothing itself, so the notification
                    // is sent here.
                    this.OnPropertyChanged(nameof(this.MicroscopeIsConnected));
                    this.CheckDetector();
                });
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the DetectorText.
        /// </summary>
        public string DetectorText
        {
            get
            {
                if ((this.quadDef != null) && (this.quadDef.Detector != null))
                {
                    return this.quadDef.Detector.DisplayName();
                }

                return detectorTextDefault;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the DetectorChecked.
        /// </summary>
        public bool DetectorChecked
        {
            get
            {
                // True exactly when the quad definition exists and holds a detector.
                return (this.quadDef != null) && (this.quadDef.Detector != null);
            }

            set
            {
                // Setting the current value does nothing and raises nothing.
                if ((this.quadDef != null) && (this.DetectorChecked != value))
                {
                    if (value)
                    {
                        // When disconnected, ReadDetectorSettings returns null. Setting true then
                        // leaves Detector null, and DetectorChecked still reads false.
                        this.quadDef.Detector = this.ReadDetectorSettings();
                    }
                    else
                    {
                        this.quadDef.Detector = null;
                    }

                    this.OnPropertyChanged(nameof(this.DetectorChecked));
                    this.OnPropertyChanged(nameof(this.DetectorText));
                }
            }
        }

        /// <summary>
        /// Gets the id of the display to construct the resource key for displayname.
        /// </summary>
        public string QuadDisplayUid => string.Format("QuadSettingsView.Display_{0}", this.quadDef.QuadIndex);

        /// <summary>
        /// Gets the id of the display to construct the resource key for displayname.
        /// </summary>
        public int QuadId => this.quadDef.QuadIndex;

        /// <summary>
        /// Gets or sets a value indicating whether the Display is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return (this.quadDef != null) && this.quadDef.Enabled;
            }

            set
            {
                if ((this.quadDef != null) && (this.quadDef.Enabled != value))
                {
                    this.quadDef.Enabled = value;
                    if (!value)
                    {
                        // Disabling a quad also clears its stored detector through the
                        // DetectorChecked setter, after quadDef.Enabled has already been set.
                        this.DetectorChecked = false;
                    }

                    this.OnPropertyChanged(nameof(this.Enabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the selected detector is not available.
        /// </summary>
        public bool DetectorNotAvailable
        {
            get
            {
                return this.detectorNotAvailable;
            }

            set
            {
                // Notifies only on a real change, so CheckDetector can call this setter repeatedly
                // without flooding bindings.
                if (this.detectorNotAvailable != value)
                {
                    this.detectorNotAvailable = value;
                    this.OnPropertyChanged(nameof(this.DetectorNotAvailable));
                }
            }
        }
        #endregion
    }
}
