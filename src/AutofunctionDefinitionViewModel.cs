/*
 * Wraps one autofunction definition and its acquisition parameters for a tile layer. It exposes
 * the definition's selection flags, checkbox visibilities and enabled states for binding, and
 * writes the chosen mode back into the definition. The four static lists decide, by matching
 * display names against the definition's name, which autofunctions show each checkbox. Choosing a
 * mode in ModeSelectedItem does one of three things: creates a new custom tile list, points the
 * definition at an existing list, or clears it. It then asks for tile selection through a
 * published HandleTilesSelectionEvent. CanEdit combines a license check with external tile-set
 * validations, and those validations can prompt the user and disable Contrast Brightness.
 * SetAutofunction must run before most members are read, since many dereference
 * AutofunctionDefinition or SemAcquisitionParameters without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AutoFunctionLibrarySem.Interfaces.Settings;
using AutoFunctionLibrarySem.Interfaces.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Autofunctions;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;
using Maps.Licensing.Interfaces;
using Maps.Plugin.SEM.API;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Logging;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;
using Perseus.Base.Types;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Autofunctions;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// MicroscopeBase supplies MicroscopeIsConnected and the OnMicroscopeIsConnected hook that is
    /// overridden below to refresh the enabled states.
    /// </summary>
    public class AutofunctionDefinitionViewModel : MicroscopeBase,
        ICollectionItem,
        ILayerDependant
    {
        #region Private Fields

        private readonly JobTools jobTools;
        private readonly ISemProjectHelper semProjectHelper;

        private readonly IEventAggregator eventAggregator;
        private readonly ILicenseService licenseService;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Annotation layer whose Guid matches the definition's ReducedAreaGuid, looked up by
        /// UpdateAutofunction. It stays null when the tile layer has no such layer, and then
        /// ReducedAreaVisibility is false.
        /// </summary>
        private IAnnotationLayer reducedArea = null;
        /// <summary>
        /// Backing field for the reason shown when CanEdit is false; reset on every external check.
        /// </summary>
        private string cannotEditReasonToolTip;
        /// <summary>
        /// Set while ModeSelectedItem creates a new custom list, so a reentrant set of
        /// ModeSelectedItem during that work returns at once instead of creating a second list.
        /// </summary>
        private bool suspendUpdates;


        /// <summary>
        /// Autofunctions that can show the Align checkbox; AlignSelectedVisible compares each
        /// DisplayName with the definition's Name.
        /// </summary>
        private static readonly List<AutoFunctionInfo> initialSelectable = new List<AutoFunctionInfo>
        {
            AutofunctionsHelper.sourceTiltInfo,
            AutofunctionsHelper.sourceTiltMapsInfo,
            AutofunctionsHelper.contrastBrightnessInfo,
            AutofunctionsHelper.focusInfo,
            AutofunctionsHelper.focusMapsInfo,
            AutofunctionsHelper.lensAlignmentInfo,
            AutofunctionsHelper.focusAfterLensAlignmentInfo,
            AutofunctionsHelper.focusAfterLensAlignmentMapsInfo,
            AutofunctionsHelper.stigmatorCenteringInfo,
            AutofunctionsHelper.stigmatorCenteringMapsInfo,
            AutofunctionsHelper.stigmatorInfo,
            AutofunctionsHelper.focusAfterStigmatorInfo,
            AutofunctionsHelper.focusAfterLensAlignmentMapsInfo,
            AutofunctionsHelper.roughPositionAlignmentInfo,
            AutofunctionsHelper.finalContrastBrightnessInfo,
            AutofunctionsHelper.finalFocusInfo,
            AutofunctionsHelper.finalFocusMapsInfo,
            AutofunctionsHelper.finePositionAlignmentInfo
        };

        /// <summary>
        /// Autofunctions that can show the Brief checkbox, read by BriefSelectedVisible.
        /// </summary>
        private static readonly List<AutoFunctionInfo> briefSelectable = new List<AutoFunctionInfo>
        {
            AutofunctionsHelper.sourceTiltInfo,
            AutofunctionsHelper.sourceTiltMapsInfo,
            AutofunctionsHelper.contrastBrightnessInfo,
            AutofunctionsHelper.focusInfo,
            AutofunctionsHelper.focusMapsInfo,
            AutofunctionsHelper.lensAlignmentInfo,
            AutofunctionsHelper.focusAfterLensAlignmentInfo,
            AutofunctionsHelper.focusAfterLensAlignmentMapsInfo,
            AutofunctionsHelper.stigmatorCenteringInfo,
            AutofunctionsHelper.stigmatorCenteringMapsInfo,
            AutofunctionsHelper.stigmatorInfo,
            AutofunctionsHelper.focusAfterStigmatorInfo,
            AutofunctionsHelper.focusAfterLensAlignmentMapsInfo,
            AutofunctionsHelper.roughPositionAlignmentInfo,
            AutofunctionsHelper.finalContrastBrightnessInfo,
            AutofunctionsHelper.finalFocusInfo,
            AutofunctionsHelper.finalFocusMapsInfo,
            AutofunctionsHelper.finePositionAlignmentInfo
        };

        /// <summary>
        /// Unlike the first two lists, this list and onceSelectable hold positionAlignmentInfo
        /// instead of roughPositionAlignmentInfo and finePositionAlignmentInfo.
        /// </summary>
        private static readonly List<AutoFunctionInfo> localSelectable = new List<AutoFunctionInfo>
        {
            AutofunctionsHelper.sourceTiltInfo,
            AutofunctionsHelper.sourceTiltMapsInfo,
            AutofunctionsHelper.contrastBrightnessInfo,
            AutofunctionsHelper.focusInfo,
            AutofunctionsHelper.focusMapsInfo,
            AutofunctionsHelper.lensAlignmentInfo,
            AutofunctionsHelper.focusAfterLensAlignmentInfo,
            AutofunctionsHelper.focusAfterLensAlignmentMapsInfo,
            AutofunctionsHelper.stigmatorCenteringInfo,
            AutofunctionsHelper.stigmatorCenteringMapsInfo,
            AutofunctionsHelper.stigmatorInfo,
            AutofunctionsHelper.focusAfterStigmatorInfo,
            AutofunctionsHelper.focusAfterLensAlignmentMapsInfo,
            AutofunctionsHelper.finalContrastBrightnessInfo,
            AutofunctionsHelper.finalFocusInfo,
            AutofunctionsHelper.finalFocusMapsInfo,
            AutofunctionsHelper.positionAlignmentInfo
        };

        /// <summary>
        /// Autofunctions that can show the Once checkbox, read by OnceSelectedVisible.
        /// </summary>
        private static readonly List<AutoFunctionInfo> onceSelectable = new List<AutoFunctionInfo>
        {
            AutofunctionsHelper.sourceTiltInfo,
            AutofunctionsHelper.sourceTiltMapsInfo,
            AutofunctionsHelper.contrastBrightnessInfo,
            AutofunctionsHelper.focusInfo,
            AutofunctionsHelper.focusMapsInfo,
            AutofunctionsHelper.lensAlignmentInfo,
            AutofunctionsHelper.focusAfterLensAlignmentInfo,
            AutofunctionsHelper.focusAfterLensAlignmentMapsInfo,
            AutofunctionsHelper.stigmatorCenteringInfo,
            AutofunctionsHelper.stigmatorCenteringMapsInfo,
            AutofunctionsHelper.stigmatorInfo,
            AutofunctionsHelper.focusAfterStigmatorInfo,
            AutofunctionsHelper.focusAfterLensAlignmentMapsInfo,
            AutofunctionsHelper.finalContrastBrightnessInfo,
            AutofunctionsHelper.finalFocusInfo,
            AutofunctionsHelper.finalFocusMapsInfo,
            AutofunctionsHelper.positionAlignmentInfo
        };

        #endregion //Private Fields


        #region Ctor

        /// <summary>
        /// The base call tolerates a null jobTools through ?., but ExecuteNow later hands jobTools
        /// to RunAutofunctionDialog. The mode collection is kept by reference, so items that
        /// CreateAndSetNewTileList inserts also appear in the caller's collection.
        /// </summary>
        public AutofunctionDefinitionViewModel(JobTools jobTools,
                                               IDialogService dialogService,
                                               ISemProjectHelper semProjectHelper,
                                               ITileLayer tileLayer,
                                               ILayerDataCache<SemAcquisitionParameters> layerDataCache,
                                               IDispatcherService dispatcherService,
                                               IEventAggregator eventAggregator,
                                               ILicenseService licenseService,
                                               ObservableCollection<AfModeSelectionItem> availableModeSelectionItems)
                                        : base(jobTools?.MicroscopeManager, dispatcherService)
        {
            this.jobTools = jobTools;
            this.semProjectHelper = semProjectHelper;
            this.eventAggregator = eventAggregator;
            this.licenseService = licenseService;
            this.dialogService = dialogService;

            // ExecuteNowCommand follows CanExecute, while the settings and tile-editing commands
            // are always available.
            ExecuteNowCommand = new MapsCommand(ExecuteNow, () => CanExecute, nameof(ExecuteNowCommand), false);
            OpenSettingsCommand = new MapsCommand(OpenSettings, () => true, nameof(OpenSettingsCommand), false);
            // The parameter is ignored; every invocation publishes a StartTilesSelection request.
            EditTilesSelectionCommand = new MapsCommand(_ => HandleTilesSelection(TilesSelectionRequest.StartTilesSelection), () => true, nameof(EditTilesSelectionCommand), false);

            TileLayer = tileLayer;
            ModeAvailableItems = availableModeSelectionItems;
            // Subscribes to a process-wide validation service. A request carrying this layer's
            // Guid makes bindings re-read CanEdit, which reruns the external checks.
            SemApi.Current.ExternalTileSetValidationService.ValidationRequested += ExternalTileSetValidationService_ValidationRequested;
        }

        private void ExternalTileSetValidationService_ValidationRequested(object sender, Guid e)
        {
            // Requests for other layers are ignored, as are all requests that arrive before a tile
            // layer is set.
            if (TileLayer == null || e != TileLayer.Guid)
                return;
            OnPropertyChanged(nameof(CanEdit));
        }

        /// <summary>
        /// A connection change alters all four Enabled properties and CanExecute, so each one is
        /// re-announced.
        /// </summary>
        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);
            OnPropertyChanged(nameof(AlignSelectedEnabled));
            OnPropertyChanged(nameof(BriefSelectedEnabled));
            OnPropertyChanged(nameof(LocalSelectedEnabled));
            OnPropertyChanged(nameof(OnceSelectedEnabled));
            OnPropertyChanged(nameof(CanExecute));
        }

        #endregion //End Ctor

        /// <summary>
        /// Execution needs a connected microscope and is refused whenever the settings are
        /// position-alignment settings.
        /// </summary>
        public bool CanExecute => MicroscopeIsConnected && !(Settings is IPositionAlignmentSettings);

        /// <summary>
        /// Reading this property has side effects: the external check resets and may set
        /// CannotEditReasonToolTip, and it can show a dialog or disable the autofunction. Example:
        /// an activated license and no validation reporting auto contrast disabled gives true.
        /// </summary>
        public bool CanEdit => licenseService.GetLicense(LicenseOptionName.AFAB).IsActivated && !CheckIfACBDisabledFromExternalSource();

        public string CannotEditReasonToolTip
        {
            get 
            {
                return cannotEditReasonToolTip; 
            }
            set
            {
                cannotEditReasonToolTip = value;
                OnPropertyChanged(nameof(CannotEditReasonToolTip));
            }
        }

        /// <summary>
        /// Returns true only for a Contrast Brightness definition for which some external
        /// validation reports auto contrast disabled on this layer, and the first such validation
        /// decides. If the function is currently selected, the user is asked: No runs that
        /// validation's clear callback with the layer Guid, and Yes calls DisableAF. In both cases
        /// the reason becomes the tooltip. Other types return false with an empty tooltip.
        /// </summary>
        private bool CheckIfACBDisabledFromExternalSource()
        {
            // Cleared first so that a reason from an earlier check does not linger once no
            // validation applies.
            CannotEditReasonToolTip = string.Empty;
            if (AutofunctionDefinition.Settings.Type != AutoFunctionType.ContrastBrightness)
                return false;

            foreach (var validation in SemApi.Current.ExternalTileSetValidationService.Validations)
            {
                // Needs TileLayer to be set, since its Guid is passed to every validation.
                if (validation.IsAutoContrastDisabled(TileLayer.Guid, out string reasonMessage, out Action<Guid> clearFunction))
                {
                    if (IsACBSelected)
                    {
                        string message = $"The Auto Contrast Brightness autofunction is currently enabled but must be disabled due to: \n\n{reasonMessage}" +
                                              $"\n\nAre you sure you want to do this?";
                        if (dialogService.ShowMessage("Disable Auto Contrast Brightness", message, MessageDialog.ButtonPreset.YesNo, MessageDialog.DialogIcon.Warning) == MessageDialog.Result.No)
                            clearFunction(TileLayer.Guid);
                        else DisableAF();
                    }
                    CannotEditReasonToolTip = reasonMessage;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the definition is Contrast Brightness and the served mode is one of the three
        /// Contrast Brightness modes or a manual tile list; other types are never treated as
        /// selected.
        /// </summary>
        private bool IsACBSelected
        {
            get
            {
                if (Settings.Type == AutoFunctionType.ContrastBrightness)
                {
                    return ModeSelectedItem.Type == AligningType.OnceContrastBrightness ||
                    ModeSelectedItem.Type == AligningType.BriefContrastBrightness ||
                    ModeSelectedItem.Type == AligningType.LocalContrastBrightness ||
                    ModeSelectedItem.Type == AligningType.ManualTilesList;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Set by SetAutofunction and OnEnabledElementsChanged; only AlignSelectedEnabled and
        /// BriefSelectedEnabled read it.
        /// </summary>
        private bool IsCustomMea { get; set; }

        #region Properties

        public ITileLayer TileLayer { get; private set; }

        public ISemAcquisitionParameters SemAcquisitionParameters { get; private set; }
        #endregion //Properties

        #region Public Methods

        /// <summary>
        /// Only Align and Brief depend on this flag, so only those two are re-announced.
        /// </summary>
        public void OnEnabledElementsChanged(bool isCustomMea)
        {
            IsCustomMea = isCustomMea;
            OnPropertyChanged(nameof(AlignSelectedEnabled));
            OnPropertyChanged(nameof(BriefSelectedEnabled));
        }

        #endregion //End Public Methods

        #region Commands

        public ICommand ExecuteNowCommand { get; private set; }

        public ICommand OpenSettingsCommand { get; private set; }

        public ICommand EditTilesSelectionCommand { get; private set; }
        #endregion //Commands

        #region Properties


        /// <summary>
        /// Null when no definition is set or when the definition does not implement
        /// IAutofunctionDefinitionNoExtDep.
        /// </summary>
        public IAutofunctionDescription AutofunctionDescription => (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.AutofunctionDescription;

        public IAutofunctionDefinition AutofunctionDefinition { get; private set; }

        public ISettings Settings => AutofunctionDefinition?.Settings;

        /// <summary>
        /// The getter falls back to false when the definition is missing or lacks the NoExtDep
        /// interface, but the setter writes straight to AutofunctionDefinition. It raises a change
        /// only when the value differs. The three flags below follow the same pattern.
        /// </summary>
        public bool AlignSelected
        {
            get => (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.AlignSelected ?? false;
            set
            {
                if (AutofunctionDefinition.AlignSelected != value)
                {
                    AutofunctionDefinition.AlignSelected = value;
                    OnPropertyChanged(nameof(AlignSelected));
                }
            }
        }

        public bool BriefSelected
        {
            get => (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.BriefSelected ?? false;
            set
            {
                if (AutofunctionDefinition.BriefSelected != value)
                {
                    AutofunctionDefinition.BriefSelected = value;
                    OnPropertyChanged(nameof(BriefSelected));
                }
            }
        }

        public bool LocalSelected
        {
            get => (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.LocalSelected ?? false;
            set
            {
                if (AutofunctionDefinition.LocalSelected != value)
                {
                    AutofunctionDefinition.LocalSelected = value;
                    OnPropertyChanged(nameof(LocalSelected));
                }
            }
        }

        public bool OnceSelected
        {
            get => (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.OnceSelected ?? false;
            set
            {
                if (AutofunctionDefinition.OnceSelected != value)
                {
                    AutofunctionDefinition.OnceSelected = value;
                    OnPropertyChanged(nameof(OnceSelected));
                }
            }
        }

        /// <summary>
        /// True only when the parameters implement the NoExtDep interface and report a maps tile
        /// set; in that case Align and Brief are hidden.
        /// </summary>
        private bool IsStandardMapsTileSet => (SemAcquisitionParameters as ISemAcquisitionParametersNoExtDep)?.IsMapsTileset ?? false;

        /// <summary>
        /// A name found in initialSelectable shows the checkbox only outside standard maps tile
        /// sets; a null name matches only an entry whose DisplayName is null.
        /// </summary>
        public bool AlignSelectedVisible => !IsStandardMapsTileSet && initialSelectable.Any(x => x.DisplayName == (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.Name);

        public bool BriefSelectedVisible => !IsStandardMapsTileSet && briefSelectable.Any(x => x.DisplayName == (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.Name);

        /// <summary>
        /// Local and Once ignore the tile-set kind and depend on the name match alone.
        /// </summary>
        public bool LocalSelectedVisible => localSelectable.Any(x => x.DisplayName == (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.Name);

        public bool OnceSelectedVisible => onceSelectable.Any(x => x.DisplayName == (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.Name);


        /// <summary>
        /// Hidden keeps the checkbox's layout space while Collapsed removes it. On standard maps
        /// tile sets Align and Brief therefore take no room, while elsewhere a non-matching name
        /// leaves a blank slot.
        /// </summary>
        public Visibility AlignSelectedVisibility => AlignSelectedVisible ? Visibility.Visible : IsStandardMapsTileSet ? Visibility.Collapsed : Visibility.Hidden;

        public Visibility BriefSelectedVisibility => BriefSelectedVisible ? Visibility.Visible : IsStandardMapsTileSet ? Visibility.Collapsed : Visibility.Hidden;

        public Visibility LocalSelectedVisibility => LocalSelectedVisible ? Visibility.Visible : Visibility.Hidden;

        public Visibility OnceSelectedVisibility => OnceSelectedVisible ? Visibility.Visible : Visibility.Hidden;

        /// <summary>
        /// Tile-selection controls show only while the definition points at a tile list; a
        /// definition must be set.
        /// </summary>
        public Visibility SelectTilesIsVisibility => AutofunctionDefinition.SelectedTilesListGuid.HasValue ? Visibility.Visible : Visibility.Hidden;


        /// <summary>
        /// Align and Brief also need IsCustomMea, while Local and Once need only a connection.
        /// </summary>
        public bool AlignSelectedEnabled => MicroscopeIsConnected && IsCustomMea;

        public bool BriefSelectedEnabled => MicroscopeIsConnected && IsCustomMea;

        public bool LocalSelectedEnabled => MicroscopeIsConnected;

        public bool OnceSelectedEnabled => MicroscopeIsConnected;



        public string Name => (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.Name;

        private string AFName => (AutofunctionDefinition as IAutofunctionDefinitionNoExtDep)?.Name ?? "";

        /// <summary>
        /// Reads false when there is no reduced area. The setter writes to the annotation layer
        /// itself, so it needs a reduced area.
        /// </summary>
        public bool IsVisible
        {
            get => reducedArea?.Visible ?? false;
            set
            {
                if (reducedArea.Visible != value)
                {
                    reducedArea.Visible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public bool ReducedAreaVisibility => reducedArea != null;

        /// <summary>
        /// First AfNoneModeSelectionItem in the collection, or null when the collection has none.
        /// </summary>
        private AfModeSelectionItem ModeNone
        {
            get { return ModeAvailableItems.FirstOrDefault(modeItem => modeItem is AfNoneModeSelectionItem); }
        }

        public ObservableCollection<AfModeSelectionItem> ModeAvailableItems { get; private set; }

        public AfModeSelectionItem ModeSelectedItem
        {
            // The selection is derived, not stored: it is the first item whose CanServe accepts
            // the current definition, else the none item. Setting it changes the definition, and
            // the getter then reports whichever item now serves it.
            get { return ModeAvailableItems.FirstOrDefault(modeItem => modeItem.CanServe(AutofunctionDefinition)) ?? ModeNone; }
            set
            {
                // Sets that arrive while a new custom list is being created are dropped, and null
                // sets are ignored too.
                if (suspendUpdates)
                    return;

                if (value == null)
                    return;

                // The ellipsis item creates a fresh custom list and points the definition at it.
                // The finally clears suspendUpdates even if creation throws, so later selections
                // are not blocked.
                if (value is AfEllipsisModeSelectionItem)
                {
                    try
                    {
                        suspendUpdates = true;
                        CreateAndSetNewTileList();
                    }
                    finally
                    {
                        suspendUpdates = false;
                    }
                }

                else
                {
                    // Needs the custom item's SelectedTileList to be non-null, since its Guid is
                    // read.
                    if (value is AfCustomModeSelectionItem selectedCustomItem)
                    { // It's a custom SelectionItem. Save parameters.
                        AutofunctionDefinition.SelectedTilesListGuid = selectedCustomItem.SelectedTileList.Guid;
                        HandleTilesSelection(TilesSelectionRequest.RefreshTileSelection);

                    }
                    else
                    { // It's a default SelectionItem. We need to make sure no tiles are selected - w/o removing the parameters.
                        AutofunctionDefinition.SelectedTilesListGuid = null;
                        HandleTilesSelection(TilesSelectionRequest.FinishTileSelection);
                    }
                }

                // Runs for every accepted value, the ellipsis included. The three flags follow the
                // chosen item's type, so at most one of them is set and an item of any other type
                // clears all three.
                AutofunctionDefinition.BriefSelected = value.Type == AligningType.BriefContrastBrightness;
                AutofunctionDefinition.LocalSelected = value.Type == AligningType.LocalContrastBrightness;
                AutofunctionDefinition.OnceSelected = value.Type == AligningType.OnceContrastBrightness;

                // SelectTilesIsVisibility changes with SelectedTilesListGuid, so it is
                // re-announced together with the selection.
                OnPropertyChanged(nameof(ModeSelectedItem));
                OnPropertyChanged(nameof(SelectTilesIsVisibility));
            }
        }


        /// <summary>
        /// Adds a custom list in order: a mode item in the shared collection, the list in the
        /// acquisition parameters, the definition's Guid, then a published request to start picking
        /// tiles. Requires SemAcquisitionParameters to be set.
        /// </summary>
        private void CreateAndSetNewTileList()
        {
            var uniqueName = CreateUniqueName("Custom List");
            var newGuid = Guid.NewGuid();
            var newTileList = new SelectedTileList(newGuid, uniqueName);
            var newModeItem = new AfCustomModeSelectionItem(newTileList);
            // Inserts before the last item, which therefore stays at the end. This needs at least
            // one item, since Count - 1 of an empty collection is -1 and Insert would throw.
            ModeAvailableItems.Insert(ModeAvailableItems.Count - 1, newModeItem);
            SemAcquisitionParameters.AutofunctionSelectedTilesLists.Add(newTileList);
            AutofunctionDefinition.SelectedTilesListGuid = newGuid;
            HandleTilesSelection(TilesSelectionRequest.StartTilesSelection);
        }

        private void HandleTilesSelection(TilesSelectionRequest request)
        {
            // Published on the calling thread; the request carries no Guid, so handlers must work
            // out the target themselves.
            eventAggregator.PublishOnCurrentThread(new HandleTilesSelectionEvent(request));
        }

        /// <summary>
        /// Picks the smallest positive number not used by a manual tile list item whose name starts
        /// with baseName. Example: with used ids 1 and 3 the loop stops at 2 and returns "Custom
        /// List 2"; with no ids it returns "Custom List 1".
        /// </summary>
        private string CreateUniqueName(string baseName)
        {
            var usedIds = ModeAvailableItems.Where(item => item.Type == AligningType.ManualTilesList && item.DisplayName.StartsWith(baseName))
                                            .Select(item => item.DisplayName.Substring(baseName.Length))
                                            .ExtractInt32()
                                            .ToList();
            usedIds.Sort();
            int newId = 1;
            // Counts upward from 1 and stops at the first gap, so numbers freed by removed lists
            // are reused.
            for (; usedIds.Contains(newId); newId++) ;

            return String.Format(@"{0} {1}", baseName, newId);

        }

        #endregion //Properties

        #region Private Methods

        /// <summary>
        /// Re-announces every property that depends on the definition or the reduced area after
        /// SetAutofunction swaps them in.
        /// </summary>
        private void NotifyChanges()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(LocalSelectedVisible));
            OnPropertyChanged(nameof(BriefSelectedVisible));
            OnPropertyChanged(nameof(AlignSelectedVisible));
            OnPropertyChanged(nameof(LocalSelected));
            OnPropertyChanged(nameof(BriefSelected));
            OnPropertyChanged(nameof(AlignSelected));
            OnPropertyChanged(nameof(OnceSelectedVisible));
            OnPropertyChanged(nameof(OnceSelected));
            OnPropertyChanged(nameof(IsVisible));
            OnPropertyChanged(nameof(Settings));
            OnPropertyChanged(nameof(AutofunctionDefinition));
            OnPropertyChanged(nameof(AutofunctionDescription));
            OnPropertyChanged(nameof(ReducedAreaVisibility));
            OnPropertyChanged(nameof(ModeAvailableItems));
            OnPropertyChanged(nameof(ModeSelectedItem));
        }

        #endregion //Private Methods

        #region Public Methods


        /// <summary>
        /// Entry point for loading a definition. Parameters and IsCustomMea are stored before
        /// UpdateAutofunction so that the properties it raises already see them, then all dependent
        /// bindings are refreshed.
        /// </summary>
        public void SetAutofunction(IAutofunctionDefinition autofunctionDefinition, ISemAcquisitionParameters semAcquisitionParameters, bool isCustomMea)
        {
            SemAcquisitionParameters = semAcquisitionParameters;
            IsCustomMea = isCustomMea;

            UpdateAutofunction(autofunctionDefinition);

            NotifyChanges();
        }

        /// <summary>
        /// Lighter update for when only the definition changes. It searches only the children of
        /// the tile layer's layer groups for the reduced area, one level deep; a null tile layer
        /// leaves reducedArea null.
        /// </summary>
        public void UpdateAutofunction(IAutofunctionDefinition autofunctionDefinition)
        {
            AutofunctionDefinition = autofunctionDefinition;
            reducedArea = TileLayer?.Layers.Where(x => x is ILayerGroup).Cast<ILayerGroup>().SelectMany(x => x.Layers).FirstOrDefault(l => l.Guid == AutofunctionDefinition.ReducedAreaGuid) as IAnnotationLayer;
            OnPropertyChanged(nameof(ModeSelectedItem));

            OnPropertyChanged(nameof(AutofunctionDefinition));
        }

        /// <summary>
        /// Runs the dialog on a thread-pool thread and returns at once. The task is not awaited, so
        /// the command finishes before the autofunction does.
        /// </summary>
        public void ExecuteNow(object parameters)
        {
            Task.Run(() =>
            {
                RunAutofunctionDialog runAutofunctionDialog = new RunAutofunctionDialog(jobTools, semProjectHelper);
                runAutofunctionDialog.Start(TileLayer, AutofunctionDefinition);
            });
        }

        /// <summary>
        /// The command parameter is passed on unchanged inside the event, together with the current
        /// definition.
        /// </summary>
        private void OpenSettings(object obj)
        {
            eventAggregator.PublishOnCurrentThread(new OpenAutofunctionsSettingsDialogEvent(AutofunctionDefinition, obj));
        }

        #endregion //End Private Methods

        #region Plugin events
        /// <summary>
        /// Requires a definition; unlike Name, this reads Name through IAutofunctionDefinition
        /// directly.
        /// </summary>
        public string GetUserFriendlyName()
        {
            return AutofunctionDefinition.Name;
        }

        /// <summary>
        /// Requires TileLayer to be set.
        /// </summary>
        public string GetCurrentLayerName()
        {
            return TileLayer.DisplayName;
        }

        #endregion Plugin events
        /// <summary>
        /// Goes through the ModeSelectedItem setter, so the none item clears the tile-list Guid,
        /// finishes tile selection and clears the three flags. A null ModeNone is ignored by the
        /// setter.
        /// </summary>
        internal void ClearAllSelected()
        {
            ModeSelectedItem = ModeNone;
        }
        /// <summary>
        /// Clears the same state as choosing the none item, but directly on the definition and
        /// without publishing a tile-selection request. It then re-announces CanEdit, whose re-read
        /// reruns the external check.
        /// </summary>
        internal void DisableAF()
        {
            AutofunctionDefinition.BriefSelected = false;
            AutofunctionDefinition.LocalSelected = false;
            AutofunctionDefinition.OnceSelected = false;
            AutofunctionDefinition.SelectedTilesListGuid = null;
            OnPropertyChanged(nameof(ModeSelectedItem));
            OnPropertyChanged(nameof(CanEdit));

            OnPropertyChanged(nameof(SelectTilesIsVisibility));

        }
    }
}
