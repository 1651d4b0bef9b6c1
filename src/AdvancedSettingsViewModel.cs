/*
 * Keeps editable copies of the XTUI service address and port, the processing service address and
 * port, and the suspend-processing-on-manual-stop flag for a settings page. ImportSettings copies
 * the stored values in from two sources and clears IsDirty. Edits made through the property
 * setters set IsDirty. Apply writes the values back to the same two objects and clears IsDirty.
 * Every assignment to IsDirty raises AreSettingsChanged. Change notices from the settings service
 * make bindings re-read the XTUI properties and, for the Processing property, the suspend flag.
 */
using System;
using Maps.Common.PerseusBase.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels.Interfaces;
using Maps.Plugins.ViewModels.Validation.Base;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Infrastructure.Shared;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class AdvancedSettingsViewModel : ValidationViewModelBase, ISettings
    {
        /// <summary>
        /// Raised from the IsDirty setter on every assignment, including when the value stays the
        /// same.
        /// </summary>
        public event EventHandler AreSettingsChanged;

        /// <summary>
        /// Source and target for the XTUI values and the suspend flag, reached through its Settings
        /// object.
        /// </summary>
        private readonly ISemSettingsService semAppSettingsService;
        /// <summary>
        /// Source and target for the processing service address and port.
        /// </summary>
        private readonly IProcessingServiceSettings processingSettings;
        
        private string processingServiceAddress;
        private int processingServicePort;

        private string xtuiAddress;
        private int xtuiPort;
        private bool processingAfterStopEnabled;
        
        
        /// <summary>
        /// Set by any setter that changes a value; cleared by ImportSettings and Apply.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// The fields stay at their defaults (null, 0, false) until ImportSettings is called.
        /// </summary>
        public AdvancedSettingsViewModel(ISemSettingsService semAppSettingsService, IProcessingServiceSettings processingSettings)
        {
            this.semAppSettingsService = semAppSettingsService;
            this.processingSettings = processingSettings;
            semAppSettingsService.PropertyChanged += SemAppSettingsService_PropertyChanged;
        }

        /// <summary>
        /// The XTUI notifications are raised for every property name the service reports. They only
        /// make bindings re-read the local fields and copy nothing from the service.
        /// </summary>
        private void SemAppSettingsService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(XTUIAddress));
            OnPropertyChanged(nameof(XTUIPort));

            if(e.PropertyName == nameof(ISemAppSettingsNoExtDep.Processing))
            {
                OnPropertyChanged(nameof(ProcessingAfterStopEnabled));
            }
        }


        #region Properties
        
        public string ProcessingServiceAddress
        {
            get => processingServiceAddress;
            set
            {
                // An equal value leaves IsDirty untouched and raises nothing. The string
                // comparison is by value, not by reference.
                if(processingServiceAddress != value)
                {
                    processingServiceAddress = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(ProcessingServiceAddress));
                }
            }
        }

        public int ProcessingServicePort
        {
            get => processingServicePort;
            set
            {
                if(processingServicePort != value)
                {
                    processingServicePort = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(ProcessingServicePort));
                }
            }
        }

        public string XTUIAddress
        {
            get => xtuiAddress;
            set
            {
                if(xtuiAddress != value)
                {
                    xtuiAddress = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(XTUIAddress));
                }

            }
        }

        public int XTUIPort
        {
            get => xtuiPort;
            set
            {
                if( xtuiPort != value)
                {
                    xtuiPort = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(XTUIPort));
                }
            }
        }

        public bool ProcessingAfterStopEnabled
        {
            get => processingAfterStopEnabled;
            set
            {
                if (value != processingAfterStopEnabled)
                {
                    processingAfterStopEnabled = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(ProcessingAfterStopEnabled));

                }
            }
        }


        #endregion
        
        

        private void OnAreSettingsChanged()
        {
            AreSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        #region ISettings functions
        /// <summary>
        /// No rule is checked, so the page always reports itself valid.
        /// </summary>
        public bool IsValid { get => true; }
        public bool IsDirty { get => isDirty;
            set
            {
                if(isDirty != value)
                {
                    isDirty = value; 
                    OnPropertyChanged(nameof(IsDirty));
                }
                // This sits outside the if, so ImportSettings and Apply raise AreSettingsChanged
                // even when IsDirty was already false.
                OnAreSettingsChanged();
            }
        }

        public void ImportSettings()
        {
            // The backing fields are written directly so the import does not set IsDirty.
            // ProcessingAfterStopEnabled goes through its setter and may set IsDirty, which the end
            // of this method then clears.
            xtuiAddress = semAppSettingsService.Settings.XtuiSettings.ServiceAddress;
            xtuiPort = semAppSettingsService.Settings.XtuiSettings.ServicePort;

            // The processing address and port come from processingSettings, not from the settings
            // service.
            processingServiceAddress = processingSettings.ServiceAddress;
            processingServicePort = processingSettings.ServicePort;
            ProcessingAfterStopEnabled = semAppSettingsService.Settings.Processing.SuspendProcessingWhenManualStop;
            // The four fields written directly bypassed their setters, so their notifications are
            // raised here. The suspend flag is left out because its setter already raised one if
            // the value changed.
            OnPropertyChanged(nameof(ProcessingServiceAddress));
            OnPropertyChanged(nameof(ProcessingServicePort));
            OnPropertyChanged(nameof(XTUIAddress));
            OnPropertyChanged(nameof(XTUIPort));

            IsDirty = false;
        }

        /// <summary>
        /// Intentionally empty; nothing is reloaded here.
        /// </summary>
        public void RefreshSettings()
        {
        }


        
        /// <summary>
        /// Writes the edited values back without any validation and always returns Succeed. The
        /// XTUI values and the suspend flag go to the service's Settings; the address and port go
        /// to processingSettings.
        /// </summary>
        public ApplySettingsResult Apply()
        {
            semAppSettingsService.Settings.XtuiSettings.ServiceAddress = XTUIAddress;
            semAppSettingsService.Settings.XtuiSettings.ServicePort = XTUIPort;


            processingSettings.ServiceAddress = ProcessingServiceAddress;
            processingSettings.ServicePort = ProcessingServicePort;
            semAppSettingsService.Settings.Processing.SuspendProcessingWhenManualStop = ProcessingAfterStopEnabled;
            IsDirty = false;

            return ApplySettingsResult.Succeed;

        }

        #endregion

    }
}
