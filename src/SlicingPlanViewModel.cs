/*
 * Feeds the slice graphic for the selected tileset by converting the job's slice thickness and the
 * tileset's optical spacing and slice positions into nanometre values on a SliceGraphicsViewModel.
 * Model change notifications from the selection base refresh the optical data. Project changes
 * swap in a new job settings object, whose SliceThickness changes keep the graphic's physical
 * thickness current. An irregular-slices warning view model is built alongside from the same
 * services.
 */
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Model.Project;
using Plugin.SEM.Infrastructure;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Plugin.SEM.Interfaces;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class SlicingPlanViewModel : SelectionBase
    {
        /// <summary>
        /// Converts metres to nanometres: 50E-9 m times 1E9 gives 50.
        /// </summary>
        private const double m2nm = 1E9;

        private readonly ISemProjectHelper semProjectHelper;

        private IVsJobSettings vsJobSettings;

        public SlicingPlanViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ISemProjectHelper semProjectHelper, ISemMicroscopeManager microscopeManager, IDispatcherService dispatcherService) :
                                    base(selectionService, layersManagerService, tileLayerDataCache, microscopeManager, dispatcherService)
        {
            this.semProjectHelper = semProjectHelper;
            SliceGraphicsViewModel = new SliceGraphicsViewModel();
            // vsJobSettings is still null here, so this uses the 50E-9 default, 50 nm, until a
            // project change loads the real settings.
            SliceGraphicsViewModel.PhysicalSliceThickness = SliceThickness * m2nm;
            IrregularSlicesWarningViewModel = new IrregularSlicesWarningViewModel(
                selectionService, 
                layersManagerService, 
                tileLayerDataCache, 
                semProjectHelper, 
                microscopeManager, 
                dispatcherService);
            // The name registered here is one of the names OnModelChanged reacts to.
            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
            
            this.semProjectHelper.ApplicationService.CurrentProjectChanged += applicationService_CurrentProjectChanged;
        }

        public bool IsVisible => true;
        public string CurrentTilesetName => TileLayer?.DisplayName;

        public SliceGraphicsViewModel SliceGraphicsViewModel { get; private set; }

        public IrregularSlicesWarningViewModel IrregularSlicesWarningViewModel { get; private set; }

        public double SliceThickness => vsJobSettings?.SliceThickness ?? 50E-9;

        public bool IsAvailable
        {
            get { return vsJobSettings != null; }
        }

        /// <summary>
        /// Attaches the thickness handler to the newly loaded settings. The previous subscription
        /// is removed by the project-change handler before this runs.
        /// </summary>
        private void ReloadProject()
        {
            vsJobSettings = semProjectHelper.SemProjectSettings.VsJobSettings;
            vsJobSettings.PropertyChanged += vsJobSettings_PropertyChanged;
            SliceGraphicsViewModel.PhysicalSliceThickness = SliceThickness * m2nm;
        }

        private void applicationService_CurrentProjectChanged(object sender, EventArgs e)
        {
            if (vsJobSettings != null)
            {
                vsJobSettings.PropertyChanged -= vsJobSettings_PropertyChanged;
            }
            ReloadProject();
        }

        private void vsJobSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IVsJobSettings.SliceThickness))
            {
                SliceGraphicsViewModel.PhysicalSliceThickness = SliceThickness * m2nm;
            }
        }

        /// <summary>
        /// For acquisition-parameter changes, the tick step becomes the optical spacing in
        /// nanometres and the optical positions are rebuilt. Without parameters, a tick step of 10
        /// and no positions are used, and the physical thickness is reassigned in both cases.
        /// Tileset and name changes only refresh CurrentTilesetName.
        /// </summary>
        protected override void OnModelChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnModelChanged(propertyName);
            switch (propertyName)
            {
                case "SemAcquisitionParameters":
                case "UsedEnergyPositions":
                case "MeaSettings":
                case "EnergyLevels":
                    if(SemAcquisitionParameters != null)
                    {
                        SliceGraphicsViewModel.TickStepSize = SemAcquisitionParameters.MeaSettings.OpticalSpacing * m2nm;
                        SliceGraphicsViewModel.OpticalSlicePositions = EnergyHelper.CreateOpticalSlicesList(SemAcquisitionParameters);
                    }
                    else
                    {
                        SliceGraphicsViewModel.TickStepSize = 10;
                        SliceGraphicsViewModel.OpticalSlicePositions = new List<double>();
                    }
                    SliceGraphicsViewModel.PhysicalSliceThickness = SliceThickness * m2nm;
                    OnPropertyChanged("IsVisible");
                    break;
                case "TileLayer":
                case "DisplayName":
                    OnPropertyChanged("CurrentTilesetName");
                    break;
            }
        }
    }
}
