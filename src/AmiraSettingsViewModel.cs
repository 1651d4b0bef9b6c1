/*
 * Mirrors three flags from the project helper's Processing settings: Amira precompute, Amira
 * info-file generation and the live tracker. Reload copies them in through the property setters.
 * It runs on construction, when the Processing object is replaced, and when one of the watched
 * properties changes on it. Apply writes the flags back while this object is detached from the
 * store's change event. Because Reload uses the setters, a reload that changes a value sets
 * IsDirty. Only ImportSettings clears it afterwards.
 */
using System;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Infrastructure.Shared;
using Maps.Plugins.ViewModels.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class AmiraSettingsViewModel : BindableBase, ISettings
    {       
        public event EventHandler AreSettingsChanged;

        private readonly ISemProjectHelper semProjectHelper;
        /// <summary>
        /// Not readonly: it always holds the Processing instance this object is subscribed to, so
        /// the later -= reaches the same instance that got the +=.
        /// </summary>
        private IProcessingSettings processingSettings;
        private bool amiraPrecomputeEnabled;
        private bool generateInfoFiles;
        private bool liveTrackerEnabled;
        private bool isDirty;

        public AmiraSettingsViewModel(ISemProjectHelper semProjectHelper)
        {
            this.semProjectHelper = semProjectHelper;
            this.processingSettings = semProjectHelper.SemSettingsService.Settings.Processing;
            processingSettings.PropertyChanged += Processing_PropertyChanged;
            semProjectHelper.SemSettingsService.Settings.PropertyChanged += SemSettingsService_PropertyChanged;
            // The fields start false, so a stored true sets IsDirty. For example, a stored
            // AmiraPrecomputeEnabled of true gives false != true, which sets IsDirty true before
            // any user edit.
            Reload();
        }

        private void Reload()
        {
            AmiraPrecomputeEnabled = semProjectHelper.SemSettingsService.Settings.Processing.AmiraPrecomputeEnabled;
            GenerateInfoFiles = semProjectHelper.SemSettingsService.Settings.Processing.GenerateAmiraInfoFiles;
            LiveTrackerEnabled = semProjectHelper.SemSettingsService.Settings.Processing.LiveTrackerEnabled;
        }

        private void SemSettingsService_PropertyChanged(object sender , System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When the whole Processing object is replaced, the handler moves from the old
            // instance to the new one and the values are read again.
            if (e.PropertyName == nameof(ISemAppSettingsNoExtDep.Processing))
            {
                processingSettings.PropertyChanged -= Processing_PropertyChanged;
                processingSettings = semProjectHelper.SemSettingsService.Settings.Processing;
                processingSettings.PropertyChanged += Processing_PropertyChanged;
                Reload();
            }
            
        }
        private void Processing_PropertyChanged(object sender , System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The first and third names come from this class's own properties. They match only
            // while the store uses the same property names. The info-file flag is named
            // differently here, so it is compared with the interface's name.
            if(e.PropertyName == nameof(AmiraPrecomputeEnabled) ||  e.PropertyName == nameof(IProcessingSettings.GenerateAmiraInfoFiles) || e.PropertyName == nameof(LiveTrackerEnabled))
            {
                // All three flags are reloaded, even when only one of them changed.
                Reload();
            }
        }

        public ApplySettingsResult Apply()
        {
            // Without detaching, the first write would raise Processing_PropertyChanged. Reload
            // would then overwrite the two flags not yet written with their old stored values, and
            // the user's edits would be lost.
            processingSettings.PropertyChanged -= Processing_PropertyChanged;
            semProjectHelper.SemSettingsService.Settings.Processing.LiveTrackerEnabled = LiveTrackerEnabled;
            semProjectHelper.SemSettingsService.Settings.Processing.AmiraPrecomputeEnabled = AmiraPrecomputeEnabled;
            semProjectHelper.SemSettingsService.Settings.Processing.GenerateAmiraInfoFiles = GenerateInfoFiles;
            processingSettings.PropertyChanged += Processing_PropertyChanged;
            // Raises AreSettingsChanged even if IsDirty was already false.
            IsDirty = false;

            return ApplySettingsResult.Succeed;

            
        }

        public void ImportSettings()
        {
            // A reload that changes values sets IsDirty true, and the next line clears it again.
            Reload();

            IsDirty = false;
        }

        /// <summary>
        /// Intentionally empty.
        /// </summary>
        public void RefreshSettings()
        {
        }

        public bool AmiraPrecomputeEnabled
        {
            get => amiraPrecomputeEnabled;
            set
            {
                if (amiraPrecomputeEnabled != value)
                {
                    amiraPrecomputeEnabled = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(AmiraPrecomputeEnabled));

                }
            }
        }
        public bool GenerateInfoFiles
        {
            get => generateInfoFiles;
            set
            {
                if (generateInfoFiles != value)
                {
                    generateInfoFiles = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(GenerateInfoFiles));
                }
            }
        }

        public bool LiveTrackerEnabled
        {
            get => liveTrackerEnabled;
            set
            {
                if (liveTrackerEnabled != value)
                {
                    liveTrackerEnabled = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(LiveTrackerEnabled));
                }
            }
        }
        /// <summary>
        /// No rule is checked, so this is always true.
        /// </summary>
        public bool IsValid { get => true; }
        public bool IsDirty { get => isDirty; set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    OnPropertyChanged(nameof(IsDirty));
                }
                // Raised on every assignment, whether or not the value changed.
                AreSettingsChanged?.Invoke(this, EventArgs.Empty);
            } }

       
    }
}
