/*
 * Keeps a list of autofunction rows in step with the acquisition parameters of the selected tile
 * set, and drives the dialogs and tile selection built on those rows. Model changes reach
 * OnModelChanged, which queues RegenerateVmsIfNeeded on the dispatcher. ReadFromModel then
 * disposes the old rows and mode choices and builds one AutofunctionDefinitionViewModel per
 * definition, all sharing the modeAvailableItems collection. The settings and aligning dialogs get
 * an AutofunctionsSettingViewModel rebuilt from those rows, and isAligning chooses which rows and
 * which aligning type it offers. Bulk commands toggle one checkbox column across all rows, and
 * aggregated events start, refresh or finish tile selection for the current row.
 */
using AutoFunctionLibrarySem.Interfaces.Settings;
using Common.AdornedImage;
using Rendario.Common.Metadata;
using Common.Quantities;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Autofunctions;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Converters;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.CSharp.RuntimeBinder;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public partial class AutofunctionsViewModel : SelectionBase,
        IHandle<OpenAutofunctionsSettingsDialogEvent>,
        IHandle<HandleTilesSelectionEvent>,
        IHandle<OpenAutofunctionsAligingDialogEvent>
    {
        private readonly ISelectionService selectionService;
        private readonly ILayersManagerService layersManagerService;
        private readonly ILayerDataCache<SemAcquisitionParameters> layerDataCache;
        private readonly ILayerLockService layerLockService;
        private readonly IViewerObjectsService viewerObjectsService;
        private readonly IWorkflowService workflowService;
        private readonly AutofunctionsManager autofunctionsManager;
        private readonly ISemProjectHelper semProjectHelper;
        private readonly JobTools jobTools;
        private readonly IEventAggregator eventAggregator;
        private readonly Maps.Plugins.Interfaces.Services.DialogService.IDialogService dialogService;
        private readonly ILicenseService licenseService;
        /// <summary>
        /// Dialog in use. While it is non-null, the Setup methods update its content instead of
        /// creating and showing another window.
        /// </summary>
        private AutofunctionsDialogModel afDialogViewModel;
        /// <summary>
        /// Settings view model last built by UpdateAFSettingsViewModel. Its Autofunctions are
        /// separate detailed view models made from the rows, and DisposeViewModels disposes and
        /// clears them.
        /// </summary>
        private AutofunctionsSettingViewModel afSettingViewModel;
        private readonly TileSelectorHelper tileSelectorHelper;
        /// <summary>
        /// Set through the SelectingReducedArea callback. While it is true, queued regeneration
        /// skips ReadFromModel, so the rows are not rebuilt during a reduced area selection.
        /// </summary>
        private bool isReducedAreaSelection;
        /// <summary>
        /// Chooses between the aligning and the plain settings form of the dialog. Both Setup entry
        /// points set it before the window is built, because UpdateAFSettingsViewModel and
        /// SetWindowTitle read it.
        /// </summary>
        private bool isAligning;
        /// <summary>
        /// Mode choices passed as one collection to every row. ReadFromModel disposes, clears and
        /// refills this same instance rather than replacing it.
        /// </summary>
        private ObservableCollection<AfModeSelectionItem> modeAvailableItems;

        /// <summary>
        /// When the current layer becomes an annotation layer while a settings view model exists,
        /// this selects the row whose reduced area Guid matches that layer. If nothing matches, or
        /// the layer is of another type, the current item stays as it was.
        /// </summary>
        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            var currentLayer = selectionService.CurrentLayer;
            if (currentLayer is IAnnotationLayer reducedArea && afSettingViewModel != null)
            {
                var oldItem = afSettingViewModel.Autofunctions
                    .FirstOrDefault(x => x.AfVM.AutofunctionDefinition.ReducedAreaGuid == reducedArea?.Guid);

                if (oldItem != null)
                {
                    afSettingViewModel.CurrentItem = oldItem;
                }
            }
        }

        /// <summary>
        /// False when there are no acquisition parameters, so the brief and align columns and the
        /// apply-alignments option stay shown.
        /// </summary>
        private bool IsStandardMapsTileSet => SemAcquisitionParameters?.IsMapsTileset ?? false;

        /// <summary>
        /// Re-raises can-execute for the align, brief and local bulk commands and raises change
        /// notifications for both column visibilities, so bound controls re-query them after a
        /// connection change.
        /// </summary>
        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);
            AlignAllCommand.RaiseCanExecuteChanged();
            BriefAllCommand.RaiseCanExecuteChanged();
            LocalAllCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(nameof(BriefVisibility));
            OnPropertyChanged(nameof(AlignVisibility));
        }

        public ObservableCollection<AutofunctionDefinitionViewModel> ListOfAutofunctionVMs { get; private set; }

        /// <summary>
        /// Tile selection starts for the new row only when Set reports a change, and it starts
        /// without asking the selector to open.
        /// </summary>
        public AutofunctionDefinitionViewModel CurrentAutofunctionVM
        {
            get => Get();
            set
            {
                if (Set<AutofunctionDefinitionViewModel>(value))
                {
                    StartTilesSelection(value, false);
                }
            }
        }

        public IMapsCommand SettingSetupCommand { get; private set; }

        public IMapsCommand AlignAllCommand { get; private set; }

        public IMapsCommand BriefAllCommand { get; private set; }

        /// <summary>
        /// Uses Hidden rather than Collapsed for a standard maps tile set, so the column keeps its
        /// layout space.
        /// </summary>
        public Visibility BriefVisibility
        {
            get
            {
                if (IsStandardMapsTileSet)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Follows the same rule as BriefVisibility.
        /// </summary>
        public Visibility AlignVisibility
        {
            get
            {
                if (IsStandardMapsTileSet)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public IMapsCommand LocalAllCommand { get; private set; }

        public IMapsCommand OnceAllCommand { get; private set; }

        /// <summary>
        /// Turning availability off clears every row's selections first and then stores the flag.
        /// OnModelChanged calls Set directly when it must skip that clearing.
        /// </summary>
        public bool AutofunctionsAreAvailable
        {
            get => Get();
            set
            {
                if (value == false)
                {
                    ClearAllAutoFunctions();
                }

                Set(value);
            }
        }

        private void CreateCommands()
        {
        }

        private void AligningSettingSetupExecute(MultiEnergyAligningViewModel multiEnergyAligningViewModel, bool showAlignButton)
        {
            isAligning = true;
            SetupAligningAFWindow(multiEnergyAligningViewModel, showAlignButton);
        }

        /// <summary>
        /// Entry point for the plain settings dialog. The parameter is not used.
        /// </summary>
        private void SettingSetupExecute(object param)
        {
            isAligning = false;
            SetupSettingsAFWindow();
        }

        /// <summary>
        /// If a dialog is already in use, this only reselects the current row and reassigns
        /// content, keeping the existing settings view model. Otherwise it builds the settings view
        /// model, shows reduced areas, then creates, titles and shows the aligning dialog.
        /// </summary>
        private void SetupAligningAFWindow(MultiEnergyAligningViewModel multiEnergyAligningViewModel, bool showAlignButton)
        {
            if (afDialogViewModel != null)
            {
                UpdateAFWindow();
                return;
            }

            UpdateAFSettingsViewModel();
            SetVisibilityOfReducedAreas(true);

            afDialogViewModel = new AutofunctionsAligningSettingDialogModel(afSettingViewModel, multiEnergyAligningViewModel, showAlignButton);
            afDialogViewModel.Closing += afDialog_Closing;
            afDialogViewModel.SetWindowTitle(isAligning, TileLayer?.DisplayName);
            afDialogViewModel.ShowDialog();
        }

        /// <summary>
        /// Follows the same flow as SetupAligningAFWindow, but wraps the settings view model alone
        /// in the plain settings dialog.
        /// </summary>
        private void SetupSettingsAFWindow()
        {
            if (afDialogViewModel != null)
            {
                UpdateAFWindow();
                return;
            }

            UpdateAFSettingsViewModel();
            SetVisibilityOfReducedAreas(true);

            afDialogViewModel = new AutofunctionsSettingDialogModel(afSettingViewModel);
            afDialogViewModel.Closing += afDialog_Closing;
            afDialogViewModel.SetWindowTitle(isAligning, TileLayer?.DisplayName);
            afDialogViewModel.ShowDialog();
        }

        /// <summary>
        /// Precondition: afSettingViewModel must list a row with the same Settings instance as
        /// CurrentAutofunctionVM, because First throws when none matches. With no current row, the
        /// selection is left alone.
        /// </summary>
        private void UpdateAFWindow()
        {
            if (CurrentAutofunctionVM != null)
            {
                afSettingViewModel.CurrentItem = afSettingViewModel.Autofunctions.First(x => x.Settings == CurrentAutofunctionVM.Settings);
            }

            afDialogViewModel.Content = afSettingViewModel;
        }

        /// <summary>
        /// Gives each detailed view model the settings of the other rows of the same settings type,
        /// keyed by row name. For rows A and B of one type and C of another, A gets only B.
        /// ToDictionary throws if two of those rows share a name.
        /// </summary>
        private AutofunctionDetailedSettingViewModel CreateAFDetailedSettings(IEnumerable<AutofunctionDefinitionViewModel> listOfAutofunctionVMs, AutofunctionDefinitionViewModel x, AligningType? aligningType = null)
        {
            var dictionary = listOfAutofunctionVMs.Where(
                y => y.Settings.GetType() == x.Settings.GetType()
                     && y != x
            ).ToDictionary(z => z.Name, z => z.Settings);

            return new
                AutofunctionDetailedSettingViewModel(
                    x,
                    layerLockService,
                    jobTools?.MicroscopeManager,
                    viewerObjectsService,
                    dialogService,
                    dispatcherService,
                    licenseService,
                    autofunctionsManager,
                    dictionary,
                    aligningType);
        }

        /// <summary>
        /// Callback handed to AutofunctionsSettingViewModel. It only records whether a reduced area
        /// selection is in progress.
        /// </summary>
        private void SelectingReducedArea(bool value)
        {
            isReducedAreaSelection = value;
        }

        /// <summary>
        /// Acts only while a dialog is in use. It rebuilds the settings view model from the freshly
        /// read rows, so the dialog does not keep the detailed view models that DisposeViewModels
        /// emptied, then updates the title and content.
        /// </summary>
        private void SetCorrectModelToAFSettingsWindow()
        {
            if (afDialogViewModel != null)
            {
                UpdateAFSettingsViewModel();
                SetVisibilityOfReducedAreas(true);

                afDialogViewModel.SetWindowTitle(isAligning, TileLayer?.DisplayName);
                afDialogViewModel.Content = afSettingViewModel;
            }
        }

        /// <summary>
        /// In aligning mode, only rows with a visible align checkbox are offered, each with
        /// AligningType.Align, and detailed settings are hidden. Otherwise all rows are offered
        /// with no aligning type.
        /// </summary>
        private void UpdateAFSettingsViewModel()
        {
            if (isAligning)
            {
                afSettingViewModel = CreateSettingsViewModel(
                    ListOfAutofunctionVMs.Where(x => x.AlignSelectedVisibility == Visibility.Visible),
                    AligningType.Align);

                afSettingViewModel.DetailedSettingsVisible = false;
                return;
            }
            
            afSettingViewModel = CreateSettingsViewModel(ListOfAutofunctionVMs);
        }
        /// <summary>
        /// Builds one detailed view model per offered row, then picks the current item. That is the
        /// row tied to the selected annotation layer, else the row matching CurrentAutofunctionVM,
        /// else the first. An empty list gives no current item.
        /// </summary>
        private AutofunctionsSettingViewModel CreateSettingsViewModel(IEnumerable<AutofunctionDefinitionViewModel> listOfAutofunctionVMs, AligningType? aligningType = null)
        {

            var detailedSettingsVMs = listOfAutofunctionVMs.Select(x => CreateAFDetailedSettings(listOfAutofunctionVMs, x, aligningType)).ToList();

            AutofunctionDetailedSettingViewModel currentSetting = null;
            var currentLayer = selectionService.CurrentLayer;
            if (currentLayer is IAnnotationLayer reducedArea)
            {
                currentSetting = detailedSettingsVMs.FirstOrDefault(x => x.AfVM.AutofunctionDefinition.ReducedAreaGuid == reducedArea?.Guid);
            }
            else if (CurrentAutofunctionVM != null)
            {
                // None is current if CurrentAutofunctionVM is not among the listed view models, which
                // can happen in aligning mode when its align checkbox is hidden.
                currentSetting = detailedSettingsVMs.FirstOrDefault(x => x.Settings == CurrentAutofunctionVM.Settings);
            }
            else
            {
                currentSetting = detailedSettingsVMs.FirstOrDefault();
            }

            return new AutofunctionsSettingViewModel(TileLayer, selectionService, SelectingReducedArea)
            {
                Autofunctions = detailedSettingsVMs,
                CurrentItem = currentSetting
            };
        }

        /// <summary>
        /// Touches only rows that have a reduced area; the rest keep their IsVisible value.
        /// </summary>
        private static void SetVisibilityOfReducedAreas(IEnumerable<AutofunctionDefinitionViewModel> list, bool visible)
        {
            foreach (var item in list)
            {
                if (item.ReducedAreaVisibility)
                {
                    item.IsVisible = visible;
                }
            }
        }

        private void SetVisibilityOfReducedAreas(bool visible)
        {
            SetVisibilityOfReducedAreas(ListOfAutofunctionVMs, visible);
        }
        /// <summary>
        /// Tears down what was built for the dialog and the mode list. It disposes and empties the
        /// detailed view models, disposes the disposable mode choices, detaches the dialog content,
        /// ends tile selection and hides reduced areas. The dialog reference itself is kept.
        /// </summary>
        private void DisposeViewModels()
        {
            if (afSettingViewModel != null)
            {
                foreach (var item in afSettingViewModel.Autofunctions)
                {
                    ((IDisposable)item)?.Dispose();
                }

                afSettingViewModel.Autofunctions.Clear();
            }

            foreach (var item in modeAvailableItems)
            {
                if (item is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

            if (afDialogViewModel != null)
            {
                // Content is set to null so the dialog no longer shows the emptied settings view
                // model.
                afDialogViewModel.Content = null;
            }

            tileSelectorHelper?.FinishSelection();
            SetVisibilityOfReducedAreas(false);
        }
        /// <summary>
        /// Rebuilds only when forced or when the row count differs from the definition count. With
        /// 3 definitions, 3 rows and force false, nothing happens; a fourth definition triggers a
        /// full rebuild. Null acquisition parameters compare as unequal to any count, so they also
        /// rebuild, leaving no rows and only the None mode.
        /// </summary>
        private void ReadFromModel(bool force)
        {
            if (SemAcquisitionParameters?.AutofunctionsDefinitions.Count != ListOfAutofunctionVMs.Count || force)
            {
                FreeUsedAfDefinitions();
                SetVisibilityOfReducedAreas(false);

                // Old rows are disposed before the list is cleared, because after Clear nothing
                // here references them.
                foreach (var item in ListOfAutofunctionVMs)
                {
                    item.Dispose();
                }

                ListOfAutofunctionVMs.Clear();

                foreach (var mode in modeAvailableItems)
                {
                    if (mode is IDisposable d)
                    {
                        d.Dispose();
                    }
                }
                modeAvailableItems.Clear();
                // The None choice is always first, even without acquisition parameters.
                modeAvailableItems.Add(new AfNoneModeSelectionItem());

                if (SemAcquisitionParameters != null)
                {
                    // A non-standard tile set gets first tile, scheduled and every image. A
                    // standard maps tile set gets every tile, first tile, one custom mode per
                    // stored selected-tiles list, and a final ellipsis entry.
                    if (!IsStandardMapsTileSet)
                    {
                        modeAvailableItems.Add(new AfModeSelectionItem("First tile", AligningType.FirstTile));
                        modeAvailableItems.Add(new AfModeSelectionItem("Scheduled", AligningType.Scheduled));
                        modeAvailableItems.Add(new AfModeSelectionItem("Every image", AligningType.EveryTile));
                    }
                    else
                    {
                        modeAvailableItems.Add(new AfModeSelectionItem("AfModeSelectionItem.EveryTile", AligningType.EveryTile));
                        modeAvailableItems.Add(new AfModeSelectionItem("AfModeSelectionItem.FirstTile", AligningType.FirstTile));

                        foreach (var list in SemAcquisitionParameters.AutofunctionSelectedTilesLists)
                        {
                            modeAvailableItems.Add(new AfCustomModeSelectionItem(list));
                        }

                        modeAvailableItems.Add(new AfEllipsisModeSelectionItem());
                    }

                    // Creates one row per definition. Each row receives the same shared mode
                    // collection and the current custom MEA flag.
                    foreach (var definition in SemAcquisitionParameters.AutofunctionsDefinitions.ToSafeList())
                    {
                        var vm = new AutofunctionDefinitionViewModel(
                            jobTools,
                            dialogService,
                            semProjectHelper,
                            TileLayer,
                            layerDataCache,
                            dispatcherService,
                            eventAggregator,
                            licenseService,
                            modeAvailableItems);

                        vm.SetAutofunction(definition, SemAcquisitionParameters, SemAcquisitionParameters.MeaSettings.IsCustom);
                        ListOfAutofunctionVMs.Add(vm);
                    }
                }

                // Rows start with reduced areas hidden. Bound views are then told that the list
                // and the values derived from the acquisition parameters may have changed.
                SetVisibilityOfReducedAreas(false);
                ConverterHelper.AssignTypeConverters();
                OnPropertyChanged(nameof(ListOfAutofunctionVMs));
                OnPropertyChanged(nameof(AutofunctionsVisibility));
                OnPropertyChanged(nameof(ApplyAlignments));
                OnPropertyChanged(nameof(ApplyAlignmentsIsVisible));
            }
        }

        private void FreeUsedAfDefinitions()
        {
            DisposeViewModels();
        }

        /// <summary>
        /// Parameter or job type changes force a rebuild, while a definitions change rebuilds only
        /// if the count changed. IsCustom is pushed to each row, and a tile layer change only
        /// recomputes IsAnyAutofunctionSelected. A beam change goes through the
        /// AutofunctionsAreAvailable setter, which clears selections when the beam is not electron.
        /// </summary>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            switch (propertyName)
            {
                case nameof(SemAcquisitionParameters):
                {
                    if (SemAcquisitionParameters != null)
                    {
                        // Autofunctions are available only for the electron beam. The rows still
                        // belong to the tile set selected before, so the flag is stored without
                        // clearing them; a beam change of the tile set itself clears its selections.
                        Set(SemAcquisitionParameters.BeamType == BeamType.Electron, nameof(AutofunctionsAreAvailable));
                    }

                    RegenerateVmsIfNeeded(true);
                    break;
                }
                case "CurrentJobType":
                    {
                        RegenerateVmsIfNeeded(true);
                        break;
                    }
                case "AutofunctionsDefinitions":
                    {
                        RegenerateVmsIfNeeded(false);
                        break;
                    }
                case "IsCustom":
                    {
                        foreach (var item in ListOfAutofunctionVMs)
                        {
                            item.OnEnabledElementsChanged(SemAcquisitionParameters.MeaSettings.IsCustom);
                        }

                        // Can-execute is refreshed through the dispatcher after every row has
                        // taken the new flag.
                        dispatcherService.BeginInvoke(() =>
                        {
                            AlignAllCommand.RaiseCanExecuteChanged();
                            BriefAllCommand.RaiseCanExecuteChanged();
                        });
                        break;
                    }
                case nameof(TileLayer):
                {
                    IsAnyAutofunctionSelected = ListOfAutofunctionVMs.Any(a => a.AlignSelected);
                    break;
                }
                case nameof(BeamType):
                {
                    AutofunctionsAreAvailable = SemAcquisitionParameters.BeamType == BeamType.Electron;
                    break;
                }
                default:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the selections of each row but keeps the rows themselves.
        /// </summary>
        private void ClearAllAutoFunctions()
        {
            foreach (var vm in ListOfAutofunctionVMs)
            {
                vm.ClearAllSelected();
            }
        }

        /// <summary>
        /// Guards only against re-entry while the rebuild is being queued. It is reset in the
        /// finally block once BeginInvoke returns, so it does not cover the queued delegate.
        /// </summary>
        private bool regeneratingVMs;

        private void RegenerateVmsIfNeeded(bool force)
        {
            if (!regeneratingVMs)
            {
                try
                {
                    regeneratingVMs = true;

                    // During a reduced area selection the rebuild is skipped, but
                    // IsAnyAutofunctionSelected is still recomputed from the current rows.
                    dispatcherService.BeginInvoke(() =>
                    {
                        if (!isReducedAreaSelection)
                        {
                            ReadFromModel(force);
                            SetCorrectModelToAFSettingsWindow();
                        }

                        IsAnyAutofunctionSelected = ListOfAutofunctionVMs.Any(a => a.AlignSelected);
                    });
                }
                finally
                {
                    regeneratingVMs = false;
                }
            }
        }

        /// <summary>
        /// True whenever acquisition parameters are present.
        /// </summary>
        public bool AutofunctionsVisibility => SemAcquisitionParameters != null;

        public bool ApplyAlignmentsIsVisible => !IsStandardMapsTileSet;

        /// <summary>
        /// Reads false without acquisition parameters. The setter writes straight into the MEA
        /// settings, so it needs them to exist.
        /// </summary>
        public bool ApplyAlignments
        {
            get => SemAcquisitionParameters?.MeaSettings.ApplyAlignments ?? false;
            set
            {
                SemAcquisitionParameters.MeaSettings.ApplyAlignments = value;
                OnPropertyChanged(nameof(ApplyAlignments));
            }
        }

        /// <summary>
        /// True when any row has its align checkbox ticked. It is recomputed after regeneration and
        /// after a tile layer change.
        /// </summary>
        public bool IsAnyAutofunctionSelected
        {
            get => Get();
            private set => Set(value);
        }

        /// <summary>
        /// Acts as a toggle over rows whose align checkbox is visible: if any of them is ticked,
        /// all are cleared, otherwise all are ticked. With three visible rows and one ticked, all
        /// three end unticked, and a second call ticks all three. Hidden rows are never changed.
        /// </summary>
        public void AlignAllExecute()
        {
            if (ListOfAutofunctionVMs.Any(a => a.AlignSelectedVisible && a.AlignSelected))
            {
                ListOfAutofunctionVMs.Where(a => a.AlignSelectedVisible).ToList()
                    .ForEach(x => x.AlignSelected = false);
                return;
            }

            ListOfAutofunctionVMs.Where(a => a.AlignSelectedVisible).ToList()
                .ForEach(x => x.AlignSelected = true);
        }

        /// <summary>
        /// Applies the same toggle rule as AlignAllExecute to the brief column.
        /// </summary>
        public void BriefAllExecute()
        {
            if (ListOfAutofunctionVMs.Any(a => a.BriefSelectedVisible && a.BriefSelected))
            {
                ListOfAutofunctionVMs.Where(a => a.BriefSelectedVisible).ToList()
                    .ForEach(x => x.BriefSelected = false);
                return;
            }

            ListOfAutofunctionVMs.Where(a => a.BriefSelectedVisible).ToList()
                .ForEach(x => x.BriefSelected = true);
        }

        /// <summary>
        /// Applies the same toggle rule as AlignAllExecute to the local column.
        /// </summary>
        public void LocalAllExecute()
        {
            if (ListOfAutofunctionVMs.Any(a => a.LocalSelectedVisible && a.LocalSelected))
            {
                ListOfAutofunctionVMs.Where(a => a.LocalSelectedVisible).ToList()
                    .ForEach(x => x.LocalSelected = false);
                return;
            }

            ListOfAutofunctionVMs.Where(a => a.LocalSelectedVisible).ToList()
                .ForEach(x => x.LocalSelected = true);
        }

        /// <summary>
        /// Applies the same toggle rule as AlignAllExecute to the once column.
        /// </summary>
        public void OnceAllExecute()
        {
            if (ListOfAutofunctionVMs.Any(a => a.OnceSelectedVisible && a.OnceSelected))
            {
                ListOfAutofunctionVMs.Where(a => a.OnceSelectedVisible).ToList()
                    .ForEach(x => x.OnceSelected = false);
                return;
            }

            ListOfAutofunctionVMs.Where(a => a.OnceSelectedVisible).ToList()
                .ForEach(x => x.OnceSelected = true);
        }

        public void Handle(OpenAutofunctionsSettingsDialogEvent message)
        {
            SettingSetupExecute(message.Param);
        }

        /// <summary>
        /// Start asks the selector to open, refresh reuses the current row without opening, and
        /// finish ends selection. Other requests are ignored.
        /// </summary>
        public void Handle(HandleTilesSelectionEvent message)
        {
            switch (message.Request)
            {
                case TilesSelectionRequest.StartTilesSelection:
                    StartTilesSelection(CurrentAutofunctionVM, true);
                    break;
                case TilesSelectionRequest.RefreshTileSelection:
                    StartTilesSelection(CurrentAutofunctionVM, false);
                    break;
                case TilesSelectionRequest.FinishTileSelection:
                    FinishTilesSelection();
                    break;
                default:
                    break;
            }
        }

        public void Handle(OpenAutofunctionsAligingDialogEvent message)
        {
            AligningSettingSetupExecute(message.MultiEnergyAligningViewModel, message.ShowAlignButton);
        }

        /// <summary>
        /// Runs only for a row whose definition has a selected-tiles list Guid. The list is looked
        /// up among the stored lists and is passed as null if no Guid matches. A null row,
        /// definition or Guid ends any running selection instead.
        /// </summary>
        public void StartTilesSelection(AutofunctionDefinitionViewModel afdViewModel, bool requestOpen)
        {
            if (afdViewModel?.AutofunctionDefinition?.SelectedTilesListGuid is Guid tileListGuid)
            {
                var tileList = SemAcquisitionParameters.AutofunctionSelectedTilesLists.FirstOrDefault(list => list.Guid == tileListGuid);
                tileSelectorHelper.StartSelection(
                    afdViewModel.AutofunctionDefinition,
                    TileLayer,
                    tileList,
                    SemAcquisitionParameters,
                    requestOpen);
            }
            else
            {
                FinishTilesSelection();
            }
        }

        /// <summary>
        /// Also reached from StartTilesSelection when the row has no tile list to select.
        /// </summary>
        public void FinishTilesSelection()
        {
            tileSelectorHelper.FinishSelection();
        }
    }
}
