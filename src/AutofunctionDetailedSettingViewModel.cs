/*
 * Backs the detail panel for one autofunction definition's settings. It exposes the settings
 * object together with static lists of hidden properties, per-property value limits and hidden
 * enum values. It offers commands that copy settings from another entry or reset them from the
 * current template, and it keeps a list of offered resolutions. When built with an aligning type,
 * it mirrors one selection flag of the definition view model into IsChecked in both directions:
 * AfVM change events come in through ReadChanges, and user toggles go out through ApplyChanges.
 * Connection changes refresh the resolutions and command availability, and disposal notifies the
 * definition and unhooks the event.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Plugin.SEM.Interfaces;
using Maps.Plugins.ViewModels;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Licensing.Interfaces;
using AutoFunctionLibrarySem.Interfaces.Settings;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Applications.SAL;
using AutoFunctionLibrarySem.Infrastructure.Structures;
using AutoFunctionLibrarySem.Manager.StepsHelpers;
using Plugin.SEM.Infrastructure.Shared;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class AutofunctionDetailedSettingViewModel : MicroscopeBase
    {
        /// <summary>
        /// Cleared on dispose, and every command and the selection mirroring read through it, so
        /// they are only usable before disposal.
        /// </summary>
        public AutofunctionDefinitionViewModel AfVM { get; set; }

        private readonly ISemMicroscopeManager semMicroscopeManager;
        private readonly IDialogService dialogService;
        private readonly AutofunctionsManager autofunctionsManager;

        public bool HeaderCheckboxIsVisible { get => Get(); set => Set(value); }
        public bool IsEnabled { get => Get(); set => Set(value); }
        /// <summary>
        /// ApplyChanges runs only when Set returns true; ReadChanges also assigns through this
        /// setter, so a value read from AfVM is written back to the same flag whenever Set reports
        /// a change.
        /// </summary>
        public bool IsChecked
        {
            get => Get(); set
            {
                if (Set(value))
                {
                    ApplyChanges();
                }
            }
        }

        public string Header { get => Get(); set => Set(value); }

        public ISettings Settings { get => Get(); set => Set(value); }

        public List<string> HiddenProperties { get; }

        public Dictionary<string, PropertyLimits> LimitedProperties { get; }

        public Dictionary<Type, List<object>> HiddenEnumValues { get; }

        public Dictionary<string, ISettings> OtherSettingsList { get; }
        /// <summary>
        /// Null assignments are dropped, so the last non-null choice stays; with an empty
        /// OtherSettingsList the constructor's FirstOrDefault yields null and the property is never
        /// assigned, which keeps CanCopy false.
        /// </summary>
        public ISettings OtherSettings
        {
            get => Get(); set
            {
                if (value != null)
                { Set(value); }
            }
        }

        public IMapsCommand CopySettingsCommand { get; }
        public IMapsCommand ResetReducedAreaCommand { get; }
        public IMapsCommand ResetSettingsCommand { get; }

        /// <summary>
        /// Computed on each read from the connection state and the Advanced license; it raises no
        /// change of its own, which is why OnMicroscopeIsConnected raises it and CanCopy by hand.
        /// </summary>
        public bool CanEdit => MicroscopeIsConnected && licenseService.GetLicense(LicenseOptionName.Advanced).IsActivated;
        public bool CanCopy => OtherSettings != null && CanEdit;

        private readonly AligningType aligningType;
        private readonly IViewerObjectsService viewerObjectsService;
        private readonly ILayerLockService layerLockService;
        private readonly ILicenseService licenseService;

        /// <summary>
        /// Property names exposed through HiddenProperties, taken with nameof so they follow
        /// renames in the settings interfaces; the list is static and handed out by reference, so
        /// every instance shares it.
        /// </summary>
        private static readonly List<string> hiddenProperties = new List<string> {
            nameof(IAutofunctionSettings.Type),
            nameof(IResolutionSettings.MaxErrorPctSize),
            nameof(IResolutionSettings.MaximumMeanError),
            nameof(IResolutionSettings.DetectorStabilizationTime),
            nameof(IContrastMaximizationSettings.ContrastMaximizationMaxRoughIterations),
            nameof(IContrastMaximizationSettings.ContrastMaximizationMaxExactIterations),
            nameof(IContrastMaximizationSettings.ContrastMaximizationBlackLevel),
            nameof(IContrastMaximizationSettings.ContrastMaximizationWhiteLevel),
            nameof(IAcbSettings.OptimizeForBrightness),
            nameof(IGainSettings.OptimizeGainForBrightness),
            nameof(IAcbSettings.UseServerACB),

            nameof(IAutofunctionMainSettings.HVSetStabilizationTimeMS),
            nameof(ILowAmplificationSettings.MinHVStep),
            nameof(ILowAmplificationSettings.MaxStepCountForHVStepSearch),
            nameof(ILowAmplificationSettings.MinLAStepLimitsFractionHV),
            nameof(IAutofunctionMainSettings.WDSetStabilizationTimeMS),
            nameof(ILowAmplificationSettings.MinWDStep),
            nameof(ILowAmplificationSettings.TargetWDStepSearchImageShift),
            nameof(ILowAmplificationSettings.MaxStepCountForWDStepSearch),
            nameof(ILowAmplificationSettings.WDStepSearchAllowedShiftDeviation),
            nameof(ILowAmplificationSettings.PositiveImageShiftToFCShiftDirection),
            nameof(ILowAmplificationSettings.MinFCStepLimitsFraction),
            nameof(ILowAmplificationSettings.MaxStepCount),
            nameof(ILowAmplificationSettings.MaxError),
            nameof(ILowAmplificationSettings.OpticsClipRepeatPctChange),
            nameof(ILowAmplificationSettings.OpticsClipRepeatCount),

            nameof(ISettings.Height),
            nameof(ISettings.Width),
            nameof(IResolutionSettings.ScanRotation),
            nameof(IAutofunctionMainSettings.BeamType),
        };

        /// <summary>
        /// Range and display-format objects keyed by property name; for example NumberOfFrames is
        /// held to 0 through 255, and DwellTime to 0 through double.MaxValue with the dwell time
        /// unit and format. Being static, one LimitedValue object per property serves all
        /// instances.
        /// </summary>
        private static readonly Dictionary<string, LimitedValue> limitedPropertiesViewModels = new Dictionary<string, LimitedValue>
        {
            { nameof(IAutofunctionMainSettings.DwellTime), new LimitedPhysicalValueViewModel<double>(0.0, double.MaxValue, Formats.DwellTimeUnit, Formats.DwellTimeFormat) },
            { nameof(IAutofunctionMainSettings.HFW), new LimitedPhysicalValueViewModel<double>(0.0, double.MaxValue, Formats.HFWUnit, Formats.HFWFormat) },
            { nameof(IAcbSettings.HFWsToUse), new LimitedPhysicalValueViewModel<double>(0.0, double.MaxValue, Formats.HFWUnit, Formats.HFWFormat) },
            { nameof(IResolutionSettings.PixelSize), new LimitedPhysicalValueViewModel<double>(0.0, double.MaxValue, Formats.PixelSizeUnit, Formats.PixelSizeFormat) },
            { nameof(IAutofunctionMainSettings.LineIntegration), new LimitedValueViewModel<int>(0, int.MaxValue) },
            { nameof(IAutofunctionMainSettings.NumberOfFrames), new LimitedValueViewModel<int>(0, 255) },
            { nameof(IAutofunctionMainSettings.ScanInterlacing), new LimitedValueViewModel<int>(0,int.MaxValue) },
            { nameof(IAutofunctionMainSettings.BeamCurrent), new LimitedPhysicalValueViewModel<double>(0.0, double.MaxValue,Formats.BeamCurrentUnit, Formats.BeamCurrentFormat) },
            { nameof(IAutofunctionMainSettings.WDStep), new LimitedPhysicalValueViewModel<double>(0.0, double.MaxValue, Formats.WDUnit, Formats.WDFormat) }
        };

        /// <summary>
        /// Wraps each LimitedValue in a PropertyLimits together with the names of its Value and
        /// ValueStr properties; nameof on the closed generic LimitedValueViewModel&lt;int&gt;
        /// yields only the plain member names, so the same names serve the double entries too.
        /// </summary>
        private static readonly Dictionary<string, PropertyLimits> limitedProperties = limitedPropertiesViewModels
            .Select(x => new KeyValuePair<string, PropertyLimits>(x.Key,
                new PropertyLimits(x.Value, nameof(LimitedValueViewModel<int>.Value), nameof(LimitedValueViewModel<int>.ValueStr))))
            .ToDictionary(x => x.Key, x => x.Value);

        /// <summary>
        /// Enum members to hide, keyed by enum type; only AutoContrastBrightnessType has an entry,
        /// listing four of its members.
        /// </summary>
        private static readonly Dictionary<Type, List<object>> hiddenEnumValues = new Dictionary<Type, List<object>>
        {
            { typeof(AutoContrastBrightnessType), new List<object> {
                AutoContrastBrightnessType.None,
                AutoContrastBrightnessType.ACBCombined,
                AutoContrastBrightnessType.ACBScanningElectronMicroscope,
                AutoContrastBrightnessType.ACBDetector,
            } }
        };

        /// <summary>
        /// Builds a new read-only wrapper over the Resolutions list on each read; the wrapper
        /// reflects that list rather than copying it.
        /// </summary>
        public ReadOnlyCollection<ScanResolution> AvailableResolutions => new ReadOnlyCollection<ScanResolution>(Resolutions);

        /// <summary>
        /// Replaced as a whole by UpdateAvailableResolutions, which may then insert into the new
        /// list before raising AvailableResolutions.
        /// </summary>
        private List<ScanResolution> Resolutions { get => Get(); set => Set(value); }

        public AutofunctionDetailedSettingViewModel(AutofunctionDefinitionViewModel afVM, ILayerLockService layerLockService,
            ISemMicroscopeManager semMicroscopeManager, IViewerObjectsService viewerObjectsService, IDialogService dialogService,
            IDispatcherService dispatcherService, ILicenseService licenseService, AutofunctionsManager autofunctionsManager, Dictionary<string, ISettings> otherSettingsList, AligningType? aligningType = null)
            : base(semMicroscopeManager, dispatcherService)
        {
            AfVM = afVM;
            this.semMicroscopeManager = semMicroscopeManager;
            this.dialogService = dialogService;
            this.autofunctionsManager = autofunctionsManager;
            this.layerLockService = layerLockService;
            this.viewerObjectsService = viewerObjectsService;
            this.licenseService = licenseService;

            OtherSettingsList = otherSettingsList;
            OtherSettings = OtherSettingsList.Values.FirstOrDefault();

            CopySettingsCommand = new MapsCommand(_ => CopySettings(), () => CanCopy, nameof(CopySettingsCommand), false);
            ResetReducedAreaCommand = new MapsCommand(_ => ResetReducedArea(), () => CanEdit, nameof(ResetReducedAreaCommand), false);
            ResetSettingsCommand = new MapsCommand(_ => ResetSettings(), () => CanEdit, nameof(ResetSettingsCommand), false);

            // The static collections are assigned by reference, not copied.
            HiddenProperties = hiddenProperties;
            LimitedProperties = limitedProperties;
            HiddenEnumValues = hiddenEnumValues;
            // Settings must be set before UpdateAvailableResolutions, because that method reads
            // the current resolution from it.
            Settings = afVM.Settings;
            Header = afVM.Name;
            UpdateAvailableResolutions();
            if (aligningType != null)
            {
                // Stored before SetCheckBoxes because ReadChanges switches on this field.
                this.aligningType = aligningType.Value;

                // Subscribed only when an aligning type is given; OnDispose removes the handler.
                afVM.PropertyChanged += AfVM_PropertyChanged;

                SetCheckBoxes(afVM, aligningType.Value);
            }
            else
            {
                // Without an aligning type, the selection checkbox is hidden and disabled.
                HeaderCheckboxIsVisible = false;
                IsChecked = false;
                IsEnabled = false;
            }
        }

        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);

            // The connection decides whether resolutions come from the microscope or from the
            // fixed list, so the list is rebuilt on every change.
            UpdateAvailableResolutions();

            OnPropertyChanged(nameof(CanEdit));
            OnPropertyChanged(nameof(CanCopy));
            // The copy command and the reset commands, which depend on CanEdit, are refreshed.
            CopySettingsCommand.RaiseCanExecuteChanged();
            ResetReducedAreaCommand.RaiseCanExecuteChanged();
            ResetSettingsCommand.RaiseCanExecuteChanged();
        }

        private void CopySettings()
        {
            // CopyFrom changes the Settings object in place and the reference stays the same, so
            // Settings is raised explicitly for bindings to re-read it.
            Settings.CopyFrom(OtherSettings);
            OnPropertyChanged(nameof(Settings));
        }

        private void ResetSettings()
        {
            // Finds the definition whose Settings is this very object (== on an interface type
            // compares references); FirstOrDefault gives null when none matches, and that null is
            // passed to the manager as is.
            var afDefinition = AfVM.SemAcquisitionParameters.AutofunctionsDefinitions.FirstOrDefault(x => x.Settings == Settings);
            autofunctionsManager.UpdateAfSettingsAccordingToCurrentTemplate(afDefinition);
            OnPropertyChanged(nameof(Settings));
        }

        private void ResetReducedArea()
        {
            // Same lookup as ResetSettings, but the manager applies its reduced-area template
            // update instead of the full one.
            var afDefinition = AfVM.SemAcquisitionParameters.AutofunctionsDefinitions.FirstOrDefault(x => x.Settings == Settings);
            autofunctionsManager.UpdateAfRaSettingsAccordingToCurrentTemplate(afDefinition);
            OnPropertyChanged(nameof(Settings));
        }

        private void NotifySettingsChanged()
        {
            // Runs from OnDispose, so the definition is notified when this view model is disposed.
            AfVM.AutofunctionDefinition.NotifyChanged();
        }

        private void AfVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the four selection flags mirrored by ReadChanges matter here; every other
            // property change is ignored.
            switch (e.PropertyName)
            {
                case (nameof(AutofunctionDefinitionViewModel.LocalSelected)):
                case (nameof(AutofunctionDefinitionViewModel.AlignSelected)):
                case (nameof(AutofunctionDefinitionViewModel.BriefSelected)):
                case (nameof(AutofunctionDefinitionViewModel.OnceSelected)):
                    ReadChanges();
                    break;
                default: break;
            }
        }

        private void SetCheckBoxes(AutofunctionDefinitionViewModel afVM, AligningType aligningType)
        {
            // The checkbox is shown and enabled before ReadChanges loads its initial state from
            // AfVM.
            HeaderCheckboxIsVisible = true;
            IsEnabled = true;
            ReadChanges();
        }

        private void UpdateAvailableResolutions()
        {
            // The microscope is queried only when it is connected and the acquisition parameters
            // have a beam type; a null anywhere along AfVM, SemAcquisitionParameters or BeamType
            // falls back to the fixed list.
            if (semMicroscopeManager?.IsConnected == true && AfVM?.SemAcquisitionParameters?.BeamType is { } electronBeamType)
            {
                var currentlyAvailableResolutions = semMicroscopeManager.GetCurrentlyAvailableResolutions(AfVM.SemAcquisitionParameters.BeamType);

                Collection<ScanResolution> filteredResolutions = new Collection<ScanResolution>();

                foreach (var x in currentlyAvailableResolutions)
                {
                    if (x.Width != x.Height) // removes quadratic resolutions
                    {
                        filteredResolutions.Add(x);
                    }
                }

                // Example: 1024x1024, 1536x1024 and 768x512 from the microscope become 768x512
                // then 1536x1024 after the filter and the ascending sort by width.
                Resolutions = filteredResolutions
                      .OrderBy(resolution => resolution.Width)
                      .ToList();
            }
            else
            {
                // Fallback when disconnected or without a beam type: two families of fixed
                // resolutions, kept in this order rather than sorted by width.
                Resolutions = new List<ScanResolution>
                {
                    new ScanResolution(512, 442),
                    new ScanResolution(1024, 884),
                    new ScanResolution(2048, 1768),
                    new ScanResolution(4096, 3536),

                    new ScanResolution(768, 512),
                    new ScanResolution(1536, 1024),
                    new ScanResolution(3072, 2048),
                    new ScanResolution(6144, 4096)
                };
            }

            // Reflection on the runtime type lets any settings object with a Resolution property
            // holding an ImageResolution take part; objects without such a property, or holding
            // another value type, skip this step.
            if (Settings?.GetType().GetProperty(nameof(IScanningAutofunctionSettings.Resolution)) is { } currentResolutionPropertyInfo
                && currentResolutionPropertyInfo.GetValue(Settings) is ImageResolution currentResolution)
            {
                var currentResolutionScanRes = new ScanResolution(currentResolution.Width, currentResolution.Height);

                // Equality is decided by ScanResolution's Equals. A missing current value is put
                // first so it stays in the list; for example, a square 1024x1024 setting removed
                // by the filter reappears at index 0.
                if (!Resolutions.Contains(currentResolutionScanRes))
                {
                    Resolutions.Insert(0, currentResolutionScanRes);
                }
            }

            // Raised after the possible insert, so readers get the final list.
            OnPropertyChanged(nameof(AvailableResolutions));
        }

        private void ReadChanges()
        {
            // Maps the aligning type to the AfVM flag it mirrors: Local to AlignSelected, Once to
            // BriefSelected, Regular to LocalSelected and OnceDuringClosedHotStage to
            // OnceSelected. RegularDuringClosedHotStage, Both and any other value leave IsChecked
            // untouched.
            switch (aligningType)
            {
                case AligningType.Local:
                    IsChecked = AfVM.AlignSelected;
                    break;

                case AligningType.Once:
                    IsChecked = AfVM.BriefSelected;
                    break;

                case AligningType.Regular:
                    IsChecked = AfVM.LocalSelected;
                    break;

                case AligningType.OnceDuringClosedHotStage:
                    IsChecked = AfVM.OnceSelected;
                    break;

                case AligningType.RegularDuringClosedHotStage:
                    break;
                case AligningType.Both:
                    break;
                default:
                    break;
            }
        }

        private void ApplyChanges()
        {
            // Inverse of ReadChanges with the same pairing, so the two switches must be changed
            // together; the remaining cases write nothing.
            switch (aligningType)
            {
                case AligningType.Local:
                    AfVM.AlignSelected = IsChecked;
                    break;

                case AligningType.Once:
                    AfVM.BriefSelected = IsChecked;
                    break;

                case AligningType.Regular:
                    AfVM.LocalSelected = IsChecked;
                    break;

                case AligningType.OnceDuringClosedHotStage:
                    AfVM.OnceSelected = IsChecked;
                    break;

                case AligningType.RegularDuringClosedHotStage:
                    break;
                case AligningType.Both:
                    break;
                default:
                    break;
            }
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // NotifySettingsChanged reads AfVM, so it runs before AfVM is cleared. Removing
                // the handler stops AfVM from calling ReadChanges on this instance after AfVM is
                // null, and removing a handler that was never added has no effect.
                NotifySettingsChanged();
                AfVM.PropertyChanged -= AfVM_PropertyChanged;
                AfVM = null;
            }
            base.OnDispose(disposing);
        }
    }
}
