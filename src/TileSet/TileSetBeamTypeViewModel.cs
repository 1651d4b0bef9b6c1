/*
 * Backs the beam-type part of a tileset editor. It builds the list of selectable acquisition types
 * from the microscope's beams, maps the layer's SemAcquisitionParameters to and from the selected
 * entry, and decides whether the stored beam can be used. Base-class notifications for TileLayer
 * and Permissions drive UpdateState, which first copies edit rights into CanEditBeamType and then
 * runs EvaluateBeamType to set the OK, visibility and read-only display properties. When the
 * microscope does not offer the stored beam, a warning command lets the user replace it with the
 * microscope's current beam.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Common;
using Rendario.Common.Metadata;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet
{
    public class TileSetBeamTypeViewModel : TilesetBase
    {
        private readonly ISemMicroscopeManager semMicroscopeManager;
        private readonly ISemSettingsService semAppSettingsService;
        private readonly IDialogService dialogService;

        public TileSetBeamTypeViewModel(ISelectionService selectionService,
            ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ILayerLockService layerLockService, ISemMicroscopeManager semMicroscopeManager, ISemSettingsService semAppSettingsService,
            IServiceLocator serviceFactory, ITileLayerManager tileLayerManager, IDispatcherService dispatcherService)
            : base(selectionService, layersManagerService, tileLayerDataCache, layerLockService, serviceFactory, tileLayerManager, semMicroscopeManager, dispatcherService)
        {
            this.semMicroscopeManager = semMicroscopeManager;
            this.semAppSettingsService = semAppSettingsService;
            dialogService = serviceFactory.GetService<IDialogService>();

            // The command can run only while CanEditBeamType is true. That property's setter
            // raises the re-query, so the command follows edit rights without extra wiring.
            BeamTypeWarningCommand = new MapsCommand(_ => BeamTypeWarning(), _ => CanEditBeamType, nameof(BeamTypeWarningCommand), false);

            // This must run after semMicroscopeManager is assigned, because AvailableBeams reads
            // that field to build the list.
            PopulateAvailableAcquisitionTypes();
        }

        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            // A new layer first refreshes the beam evaluation and the bound selection, then
            // recomputes the state. A permission change only needs the state. Other property names
            // are left to the base handler.
            switch (propertyName)
            {
                case nameof(TileLayer):
                    OnCurrentLayerSet();
                    UpdateState();
                    break;
                case nameof(Permissions):
                    UpdateState();
                    break;
                default:
                    return;
            }
        }

        #region Acquisition Type
        

        /// <summary>
        /// One selectable entry. A null BeamType matches any stored beam of the same acquisition
        /// type, and DisplayUid holds a key such as "Enum_BeamType_Ion".
        /// </summary>
        public class AcquisitionTypeDesc
        {
            public AcquisitionType AcquisitionType { get; set; }
            public BeamType? BeamType { get; set; }
            public string DisplayUid { get; set; }
            public string AssemblyPath { get; set; }
        }

        public AcquisitionTypeDesc SelectedAcquisitionType
        {
            get
            {
                // Returns the first entry whose acquisition type equals the stored one and whose
                // beam matches or is unset. With entries Electron and Ion and stored Standard/Ion,
                // the Ion entry is returned. If the stored beam is not in the list, the first
                // entry is shown instead, or null when the list is empty.
                if (SemAcquisitionParameters != null)
                {
                    foreach (var acquisitionType in AvailableAcquisitionTypes)
                    {
                        if (acquisitionType.AcquisitionType == SemAcquisitionParameters.AcquisitionType &&
                            ((acquisitionType.BeamType.HasValue && acquisitionType.BeamType.Value == SemAcquisitionParameters.BeamType) ||
                            !acquisitionType.BeamType.HasValue))
                        {
                            return acquisitionType;
                        }
                    }
                }

                return AvailableAcquisitionTypes.FirstOrDefault();
            }
            set
            {
                // An entry without a beam changes only the acquisition type and keeps the stored
                // beam.
                SemAcquisitionParameters.AcquisitionType = value.AcquisitionType;
                
                if(value.BeamType.HasValue)
                    SemAcquisitionParameters.BeamType = value.BeamType.Value;

                OnPropertyChanged(nameof(SelectedAcquisitionType));
            }
        }

        /// <summary>
        /// Setting the list raises SelectedAcquisitionType again, so a bound selector re-reads its
        /// match against the new entries.
        /// </summary>
        public IList<AcquisitionTypeDesc> AvailableAcquisitionTypes { get { return Get<IList<AcquisitionTypeDesc>>(); } set { Set(value); ; OnPropertyChanged(nameof(SelectedAcquisitionType)); } }

        #endregion

        #region Beam Type
        public IList<BeamType> AvailableBeams
        {
            get
            {
                // Without a microscope manager, both beam kinds are offered.
                if (semMicroscopeManager == null)
                    return new List<BeamType> { BeamType.Electron, BeamType.Ion };
                return semMicroscopeManager.AvailableBeams;
            }
        }

        private void PopulateAvailableAcquisitionTypes()
        {
            List<AcquisitionTypeDesc> list = new List<AcquisitionTypeDesc>();

            // Adds one Standard entry per available beam; no entry without a beam is produced
            // here.
            foreach (var beam in AvailableBeams)
            {
                list.Add(new AcquisitionTypeDesc { BeamType = beam, AcquisitionType = AcquisitionType.Standard, DisplayUid = GetBeamTypeUid(beam) });
            }             

            AvailableAcquisitionTypes = list;
        }

        private static string GetBeamTypeUid(BeamType beamType)
        {
            // For example, BeamType.Electron gives "Enum_BeamType_Electron". The same key feeds
            // ReadOnlyBeamType.
            return string.Format("Enum_{0}_{1}", typeof(BeamType).Name, beamType);
        }

        #endregion Beam Type

        public IMapsCommand BeamTypeWarningCommand { get; }

        public bool CanEditBeamType
        {
            get { return Get<bool>(); }
            set
            {
                // Set returns false when the value is unchanged, so the command is re-queried only
                // on a real change.
                if (!Set(value))
                    return;

                BeamTypeWarningCommand.RaiseCanExecuteChanged();
            }
        }

        public bool BeamTypeOk { get { return Get<bool>(); } set { Set(value); } }
        public bool BeamTypeVisible { get { return Get<bool>(); } set { Set(value); } }
        public string ReadOnlyBeamType { get { return Get<string>(); } set { Set(value); } }
        public bool ReadOnlyBeamTypeIsVisible { get { return Get<bool>(); } set { Set(value); } }
        
        public bool BeamTypeWarningVisible { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>
        /// Shows a Yes/No warning that names the stored beam type, using the dialog service fetched
        /// in the constructor.
        /// </summary>
        private void BeamTypeWarning()
        {
            var beamType = SemAcquisitionParameters.BeamType;
            var beamTypeString = beamType.ToString();
            var displayString = $"The acquisition type, {beamTypeString}, is not available on this microscope.  Would you like to resolve?";
            var result = dialogService.ShowMessage("Unsupported Acquisition Type", displayString, MessageDialog.ButtonPreset.YesNo, MessageDialog.DialogIcon.Warning);

            // Only a Yes answer resolves: the beam becomes the microscope's current one, as the
            // template editor does, and the state is evaluated again. Any other answer leaves it.
            if (result != MessageDialog.Result.Yes)
                return;
            
            SemAcquisitionParameters.BeamType = semMicroscopeManager.CurrentBeamType;
            OnPropertyChanged(nameof(SelectedAcquisitionType));
            UpdateState();
        }

        protected override void UpdateState()
        {
            base.UpdateState();
            // The base state runs first, so CanEditAcquisitionParameters reflects the current
            // permissions before it is copied.
            CanEditBeamType = CanEditAcquisitionParameters;
            EvaluateBeamType();
        }

        /// <summary>
        /// Returns false with the message "Beam type is not valid" when the last evaluation failed;
        /// otherwise the message is empty.
        /// </summary>
        public bool AllParamsOk(out string platformVmParamsInErr)
        {
            platformVmParamsInErr = string.Empty;

            if (!BeamTypeOk)
            {
                platformVmParamsInErr = "Beam type is not valid";
            }

            return BeamTypeOk;
        }

        private void OnCurrentLayerSet()
        {
            if (SemAcquisitionParameters != null)
            {
                EvaluateBeamType();
                OnPropertyChanged(nameof(SelectedAcquisitionType));
            }
        }

        private void EvaluateBeamType()
        {
            if (SemAcquisitionParameters != null)
            {
                // BeamTypeOk and ReadOnlyBeamType are recomputed only for Standard acquisitions;
                // other types keep their previous values. Without a microscope manager, any beam
                // counts as OK.
                if (SemAcquisitionParameters.AcquisitionType == AcquisitionType.Standard)
                {
                    BeamTypeOk = semMicroscopeManager == null ||
                                 semMicroscopeManager.AvailableBeams.Contains(SemAcquisitionParameters.BeamType);
                    ReadOnlyBeamType = GetBeamTypeUid(SemAcquisitionParameters.BeamType);
                }

                var tileLayer = TileLayer;

                // if the beam type is not OK, but we have already started tiling, we can't allow changes to it
                BeamTypeWarningVisible = !BeamTypeOk && !tileLayer.HasAcquiredTiles;

                // Exactly one of the editable selector and the read-only beam text is shown.
                BeamTypeVisible = BeamTypeOk;
                ReadOnlyBeamTypeIsVisible = !BeamTypeOk;
            }
        }
    }
}
