/*
 * Edits the energy-series settings of the selected SEM tile layer: how many energies, the spacing
 * between them, and the starting energy, also shown as the starting depth. ReadFromModel works out
 * each control's limits from the material model and the layer's high-voltage limits, then copies
 * the model values in. Limits depend on earlier results, so the order is number of energies, then
 * spacing, then energy, then depth. Each edit a user makes writes one value back to MeaSettings
 * and calls ReadFromModel again so the dependent limits are recomputed. OnModelChanged re-reads
 * when the relevant layer or settings properties change. UseSpecificEnergy switches the series
 * between off (zero levels) and the active template's count.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using Rendario.Common.Quantities;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using System;
using System.ComponentModel;
using System.Linq;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class EnergySettingViewModel : TilesetBase
    {
        private readonly ISemSettingsService settingsService;
        private readonly ITileSetTemplatesService templateService;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Kept here as well as passed to the base class.
        /// </summary>
        private readonly ILayerDataCache<SemAcquisitionParameters> layerDataCache;

        public EnergySettingViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> layerDataCache, ILayerLockService layerLockService,
            IServiceLocator serviceFactory, ITileLayerManager tileLayerManager, ISemSettingsService settingsService,
            ITileSetTemplatesService templateService, ISemMicroscopeManager microscopeManager,
            IDispatcherService dispatcherService, IDialogService dialogService)
            : base(selectionService, layersManagerService, layerDataCache, layerLockService, serviceFactory, tileLayerManager, microscopeManager, dispatcherService)
        {
            this.settingsService = settingsService;
            this.templateService = templateService;
            this.dialogService = dialogService;
            this.layerDataCache = layerDataCache;

            // These limits are placeholders. ReadFromModel replaces them once settings and layer
            // limits are available.
            NumberOfEnergies = new LimitedValueViewModel<int>(0, 250);
            NumberOfEnergies.ValueChangedByValueProperty += NumberOfEnergyLevels_ValueChangedByValueProperty;

            // Spacing and StartingDepth values are in metres, while material depths are in
            // nanometres. The code converts with 1e-9 and 1e9.
            OpticalSpacing = new LimitedPhysicalValueViewModel<double>(0, 1e-6, Formats.SliceDepthAndThicknessUnit, Formats.SliceThicknessFormat);
            OpticalSpacing.ValueChangedByValueProperty += OpticalSpacing_ValueChangedByValueProperty;

            StartingEnergy = new LimitedPhysicalValueViewModel<double>(0, 30000, Formats.LandingEnergyUnit, Formats.LandingEnergyFormat);
            StartingEnergy.ValueChangedByValueProperty += StartingEnergy_ValueChangedByValueProperty;

            StartingDepth = new LimitedPhysicalValueViewModel<double>(1e-8, 2.5e-7, Formats.SliceDepthAndThicknessUnit, Formats.SliceThicknessFormat);
            StartingDepth.ValueChangedByValueProperty += StartingDepth_ValueChangedByValueProperty;

            RegisterForEventsFrom<ISemMeaSettingsCheckable>(nameof(SemAcquisitionParameters.MeaSettings));

            PropertyChanged += EnergySettingViewModel_PropertyChanged;
        }

        /// <summary>
        /// CanEditEnergies is derived from CanEditAcquisitionParameters, so when that changes the
        /// derived property is announced too.
        /// </summary>
        private void EnergySettingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CanEditAcquisitionParameters):
                    OnPropertyChanged(nameof(CanEditEnergies));
                    break;
            }
        }

        /// <summary>
        /// This is null whenever no acquisition parameters are selected, so every caller must check
        /// it.
        /// </summary>
        private ISemMeaSettingsCheckable SemMeaSettings => SemAcquisitionParameters?.MeaSettings;

        /// <summary>
        /// Does nothing when no acquisition parameters are selected. With settings but no layer
        /// limits, the controls are reset to their current minimums instead.
        /// </summary>
        private void ReadFromModel()
        {
            if (SemAcquisitionParameters != null)
            {
                // A serial-sectioning job needs at least one energy, so a zero count is filled
                // from the active template.
                if (SemAcquisitionParameters.CurrentJobType == JobType.SerialSectioning &&
                    SemMeaSettings != null &&
                    SemMeaSettings.NumberOfEnergyLevels == 0)
                {
                    SemMeaSettings.NumberOfEnergyLevels = GetNumberOfEnergiesForCurrentTemplate();
                }
                if (SemMeaSettings != null && TileLayerLimits != null)
                {
                    double hvMax = (double)((SemTileLayerLimits)TileLayerLimits).HighVoltageMax;
                    double hvMin = (double)((SemTileLayerLimits)TileLayerLimits).HighVoltageMin;

                    const int minNumberOfEnergies = 1;
                    // This is the deepest slice in nanometres: the smaller of the depth reachable
                    // at the layer's highest voltage and the material's maximum. The cast to int
                    // truncates any fraction.
                    int maxDepth = (int)Math.Min(SemMeaSettings.Material.GetDepth(hvMax), SemMeaSettings.Material.MaximumSliceDepth);
                    // This is how many minimum-thickness slices fit between the minimum and
                    // maximum depth. For example, a 200 nm maximum depth, 20 nm minimum depth and
                    // 30 nm minimum thickness give (200-20)/30 = 6 energies. The division
                    // truncates, and the result is kept at the minimum of 1 or above.
                    int maxNumberOfEnergies = Math.Max(minNumberOfEnergies, (int)((maxDepth - SemMeaSettings.Material.MinimumSliceDepth) / SemMeaSettings.Material.MinimumSliceThickness));

                    // New limits are set without checking the value, and the model value is then
                    // loaded unchecked, so an out-of-range stored value can still show. Coercion
                    // into the new limits only happens when the user can edit energies and a
                    // series is in use.
                    NumberOfEnergies.SetMinimumMaximumNoValueCheck(minNumberOfEnergies, maxNumberOfEnergies);
                    NumberOfEnergies.SetValueNoLimitsCheck(SemMeaSettings.NumberOfEnergyLevels);
                    if (CanEditEnergies && UseSpecificEnergy)
                    {
                        NumberOfEnergies.CoerceWithinLimits();
                    }

                    double minDistanceBetweenSlices = SemMeaSettings.Material.MinimumSliceThickness * 1e-9; // from nm to m
                    double maxDistanceBetweenSlices = (maxDepth - SemMeaSettings.Material.MinimumSliceDepth); // in nm
                    double maxDistanceBetweenEnergies = maxDistanceBetweenSlices * 1e-9; // from nm to m
                    if (NumberOfEnergies.Value > 1)
                    {
                        // With N energies, N-1 gaps share the depth range. For example, a 180 nm
                        // range with 4 energies gives 180/3 = 60 nm, which is 6e-8 m. With one
                        // energy, the whole range is allowed.
                        maxDistanceBetweenEnergies = maxDistanceBetweenSlices / (NumberOfEnergies.Value - 1) * 1e-9;
                    }

                    OpticalSpacing.SetMinimumMaximumNoValueCheck(minDistanceBetweenSlices, maxDistanceBetweenEnergies);
                    OpticalSpacing.SetValueNoLimitsCheck(SemMeaSettings.OpticalSpacing);
                    if (CanEditEnergies)
                    {
                        OpticalSpacing.CoerceWithinLimits();
                    }

                    // With several energies, the lowest start energy must reach at least the
                    // minimum slice depth. The highest start energy is capped so the deepest
                    // energy, N-1 spacings further down, still ends at maxDepth.
                    if (NumberOfEnergies.Value > 1)
                    {
                        hvMin = Math.Max((double)((SemTileLayerLimits)TileLayerLimits).HighVoltageMin, SemMeaSettings.Material.GetLandingEnergy(SemMeaSettings.Material.MinimumSliceDepth));
                        // OpticalSpacing is stored in metres, so dividing by 1e-9 converts it to
                        // nanometres to match maxDepth; rounding keeps the largest spacing's start
                        // at the minimum slice depth rather than a rounding error above it.
                        double startingDepth = maxDepth - Math.Round(OpticalSpacing.Value / 1e-9, 6) * (NumberOfEnergies.Value - 1);
                        hvMax = Math.Min((double)((SemTileLayerLimits)TileLayerLimits).HighVoltageMax, SemMeaSettings.Material.GetLandingEnergy(startingDepth));
                    }

                    StartingEnergy.SetMinimumMaximumNoValueCheck(hvMin, hvMax);
                    StartingEnergy.SetValueNoLimitsCheck(SemMeaSettings.StartingEnergy);
                    if (CanEditEnergies)
                    {
                        StartingEnergy.CoerceWithinLimits();
                    }

                    // Depth is a different view of the start energy. Its limits and value are the
                    // material depths for the energy limits and value, converted from nanometres
                    // to metres.
                    StartingDepth.SetMinimumMaximumNoValueCheck(SemMeaSettings.Material.GetDepth(StartingEnergy.Minimum) * 1e-9, SemMeaSettings.Material.GetDepth(StartingEnergy.Maximum) * 1e-9);
                    StartingDepth.SetValueNoLimitsCheck(SemMeaSettings.Material.GetDepth(StartingEnergy.Value) * 1e-9);

                    if (CanEditEnergies)
                    {
                        StartingDepth.CoerceWithinLimits();
                    }
                }
                else
                {
                    // Limits stay as they were. Only the shown values fall back to each control's
                    // minimum.
                    StartingEnergy.SetValueNoLimitsCheck(StartingEnergy.Minimum);
                    NumberOfEnergies.SetValueNoLimitsCheck(NumberOfEnergies.Minimum);
                    OpticalSpacing.SetValueNoLimitsCheck(OpticalSpacing.Minimum);
                    StartingDepth.SetValueNoLimitsCheck(StartingDepth.Minimum);
                }

                // These computed properties depend on the settings that were just re-read, so each
                // is announced after every read.
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(CanEditEnergies));
                OnPropertyChanged(nameof(IsOpticalSpacingEnabled));
                OnPropertyChanged(nameof(CanIgnoreEnergy));
                OnPropertyChanged(nameof(UseSpecificEnergy));
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        protected override void OnModelChanged(string propertyName)
        {
            // The base class handles the change first, so its state, such as TileLayer, is current
            // before the re-read.
            base.OnModelChanged(propertyName);
            switch (propertyName)
            {
                case nameof(TileLayer):
                case nameof(SemAcquisitionParameters.CurrentJobType):
                // nameof here gives only the member name, such as "OpticalSpacing". Any change
                // reported under that name, from any source, causes a re-read.
                case nameof(SemAcquisitionParameters.MeaSettings.OpticalSpacing):
                case nameof(SemAcquisitionParameters.MeaSettings.StartingEnergy):
                case nameof(SemAcquisitionParameters.MeaSettings.Material):
                case nameof(SemAcquisitionParameters.MeaSettings.ReferencedTileLayerGuid):
                case nameof(SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels):
                    ReadFromModel();
                    break;
                case nameof(TileLayer.Permissions):
                    OnPropertyChanged(nameof(CanEditEnergies));
                    break;
                // A re-read is needed as well, because whether values are coerced depends on
                // CanEditEnergies, which this change affects.
                case nameof(TileLayer.HasAcquiredTiles):
                    OnPropertyChanged(nameof(CanEditEnergies));
                    ReadFromModel();
                    break;
            }
        }

        public bool IsEnabled => SemMeaSettings != null;

        public bool CanIgnoreEnergy
        {
            get
            {
                var settings = SemAcquisitionParameters;
                if (settings == null)
                    return false;

                return settings.CurrentJobType == JobType.Survey;
            }
        }

        public bool UseSpecificEnergy
        {
            // With no settings, the lifted comparison null > 0 is false, so the series counts as
            // off.
            get => SemMeaSettings?.NumberOfEnergyLevels > 0;
            set
            {
                if (SemMeaSettings != null)
                {
                    // Turning the series off when any level has non-default optics asks first. If
                    // the user answers No, the property is re-announced so the bound control goes
                    // back to the unchanged model value.
                    if (!value)
                    {
                        if (SemMeaSettings.EnergyLevels.Any(x => !x.SemMeaEnergyLevelOptics.IsDefault))
                        {
                            if (dialogService.ShowMessage("Warning", "Applying this option will remove aligned data. Do you want to continue?",
                                MessageDialog.ButtonPreset.YesNo, MessageDialog.DialogIcon.Warning) == MessageDialog.Result.No)
                            {
                                OnPropertyChanged(nameof(UseSpecificEnergy));
                                return; // Nothing changed so dont continue
                            }
                        }
                    }

                    // Property changed event will cause the view model to update
                    int newValue = 0;
                    if (value)
                    {
                        // To Number of Energies
                        newValue = GetNumberOfEnergiesForCurrentTemplate();
                        if (newValue == 0) // Cant be zero
                            newValue = 1;
                    }
                    else
                    {
                        // Turning the series off also turns off the custom beam current.
                        SemAcquisitionParameters.VsAcquisitionParameters.UseCustomBeamCurrent = false;
                    }
                    SemMeaSettings.NumberOfEnergyLevels = newValue;

                    OnPropertyChanged(nameof(UseSpecificEnergy));
                }
            }
        }

        public LimitedPhysicalValueViewModel<double> StartingDepth { get; private set; }
        public LimitedPhysicalValueViewModel<double> StartingEnergy { get; private set; }
        public LimitedPhysicalValueViewModel<double> OpticalSpacing { get; private set; }
        public LimitedValueViewModel<int> NumberOfEnergies { get; private set; }

        public bool IsVisible => SemMeaSettings != null && SemMeaSettings.IsCustom;

        public bool IsOpticalSpacingEnabled => NumberOfEnergies.Value > 1;

        /// <summary>
        /// Needs a connected microscope, general edit rights and the StartsAnalysis permission on
        /// the selected layer.
        /// </summary>
        public bool CanEditEnergies => MicroscopeIsConnected && CanEditAcquisitionParameters && TileLayer.Permissions.HasFlag(LayerPermission.StartsAnalysis);

        private void StartingEnergy_ValueChangedByValueProperty(object sender, ValueChangeEventArgs<double> e)
        {
            // Writes back only for custom settings and only when the value really differs, then
            // re-reads so the other controls' limits follow the new energy.
            if (SemMeaSettings.IsCustom && SemMeaSettings.StartingEnergy != e.NewValue)
            {
                SemMeaSettings.StartingEnergy = e.NewValue;
                ReadFromModel();
            }
        }

        private void StartingDepth_ValueChangedByValueProperty(object sender, ValueChangeEventArgs<double> e)
        {
            // The model stores only the starting energy, so the depth in metres is turned into
            // nanometres and then into the landing energy for that depth.
            double startingEnergy = SemMeaSettings.Material.GetLandingEnergy(e.NewValue * 1e9); // from m to nm
            if (SemMeaSettings.IsCustom && SemMeaSettings.StartingEnergy != startingEnergy)
            {
                SemMeaSettings.StartingEnergy = startingEnergy;
                ReadFromModel();
            }
        }

        private void NumberOfEnergyLevels_ValueChangedByValueProperty(object sender, ValueChangeEventArgs<int> e)
        {
            if (SemMeaSettings.IsCustom && SemMeaSettings.NumberOfEnergyLevels != e.NewValue)
            {
                int previousNumberOfEnergyLevels = SemMeaSettings.NumberOfEnergyLevels;
                SemMeaSettings.NumberOfEnergyLevels = e.NewValue;

                // When the series grows from a single energy, the reference energy index is set
                // again from the active template.
                if (previousNumberOfEnergyLevels == 1)
                {
                    EnergyHelper.SetReferenceEnergyIndex(templateService.ActivateTemplate, SemMeaSettings);
                }

                ReadFromModel();
            }
        }

        private void OpticalSpacing_ValueChangedByValueProperty(object sender, ValueChangeEventArgs<double> e)
        {
            // The spacing changes the start-energy limits, so ReadFromModel recomputes them.
            if (SemMeaSettings.IsCustom && SemMeaSettings.OpticalSpacing != e.NewValue)
            {
                SemMeaSettings.OpticalSpacing = e.NewValue;
                ReadFromModel();
            }
        }

        private int GetNumberOfEnergiesForCurrentTemplate()
        {
            //return X where X is based on tilelayer parameters stored in template parameters NOT on those stored in tilelayer

            var parameters = templateService.ActivateTemplate.PluginParametersObject as ISemAcquisitionParameters;
            // The template's parameters object is read with an "as" cast. If it is not
            // ISemAcquisitionParameters, the method falls back to one energy.
            if (parameters != null)
            {
                return parameters.MeaSettings.NumberOfEnergyLevels;
            }
            return 1;
        }
    }
}
