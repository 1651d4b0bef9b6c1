/*
 * Backs the advanced tile-set settings for acquisition order and early termination by maximum run
 * time. Getters read straight from the tile layer and the early termination parameters, with
 * defaults when either is missing, and setters write back and announce every property derived from
 * them. Model changes arrive in OnModelChanged, and permission changes go through UpdateState. The
 * rectangular tile set option needs time termination, an editable spiral-out order and a grid with
 * more than one row and column, and a handler on the class's own PropertyChanged keeps its
 * dependents announced.
 */
using Maps.LoggingService;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
    public class TileSetAdvancedXtAcquisitionSettingsViewModel :
        Manager.SemTilesetBase
    {
        public TileSetAdvancedXtAcquisitionSettingsViewModel(
            ISelectionService selectionService, 
            ILayersManagerService layersManagerService, 
            ISemMicroscopeManager semMicroscopeManager, 
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, 
            ISemTileLayerManager semTileLayerManager, 
            IServiceLocator serviceFactory, 
            ILayerLockService layerLockService,
            IDispatcherService dispatcherService)
            : base(
                  selectionService, 
                  layersManagerService, 
                  tileLayerDataCache, 
                  layerLockService,
                  serviceFactory, 
                  semTileLayerManager, 
                  semMicroscopeManager, 
                  dispatcherService)
        {
            // Listens to its own change events, so whoever raises CanEditAcquisitionParameters
            // also refreshes the three properties computed from it.
            this.PropertyChanged += TileSetAdvancedXtAcquisitionSettingsViewModel_PropertyChanged;
            RegisterForEventsFrom<IVsAcquisitionParameters>(
                ModelConstants.SemAcquisitionParameters.VsAcquisitionParameterPropertyName);
            RegisterForEventsFrom<ISemMeaSettingsCheckable>(
                ModelConstants.SemAcquisitionParameters.MeaSettingsPropertyName);
        }

        private void TileSetAdvancedXtAcquisitionSettingsViewModel_PropertyChanged(
            object sender, 
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CanEditAcquisitionParameters))
            {
                OnPropertyChanged(nameof(AcquisitionOrderEnabled));
                OnPropertyChanged(nameof(ShouldMakeRectBeEnabled));
                OnPropertyChanged(nameof(MakeRectInfoText));
            }
        }

        private IVsAcquisitionParameters VSAcquisitionParameters =>
            SemAcquisitionParameters?.VsAcquisitionParameters;

        // This is the model for the early termination controls
        private IEarlyTerminationParameters EarlyTerminationParameters =>
            SemAcquisitionParameters?.EarlyTerminationParameters;

        /// <summary>
        /// Announces the order-related properties when VS parameters exist, then re-reads every
        /// model-backed property.
        /// </summary>
        private void OnCurrentLayerSet()
        {
            if (VSAcquisitionParameters != null)
            {
                OnPropertyChanged(nameof(AcquisitionOrderEnabled));
                OnPropertyChanged(nameof(IsAcqOrderAvailAndSpiralOutSelected));
                OnPropertyChanged(nameof(MakeRectInfoText));
            }
            ReadFromModel();
        }

        /// <summary>
        /// Read from model, and notify UI of property change. 
        /// </summary>
        private void ReadFromModel()
        {
            // Without parameters these properties return their defaults, so only Visibility needs
            // announcing.
            if (SemAcquisitionParameters != null)
            {
                OnPropertyChanged(nameof(AcquisitionOrder));
                OnPropertyChanged(nameof(CanEditAcquisitionParameters));
                OnPropertyChanged(nameof(TerminateByTimeChecked));
                OnPropertyChanged(nameof(MaximumRunTime));
                OnPropertyChanged(nameof(MakeRectangularTileSet));
                OnPropertyChanged(nameof(MaximumRunTimeEnabled));
            }

            OnPropertyChanged(nameof(Visibility));
        }

        /// <summary>
        /// When the model has changed (not the ViewModel, this is overriden! )
        /// figure out what to do with the new value from the model.
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            // Rows and Columns feed the one-row or one-column rule of the rectangle option.
            switch (propertyName)
            {
                case nameof(TileLayer):
                case nameof(SemAcquisitionParameters.CurrentJobType):
                    OnCurrentLayerSet();
                    break;
                // Update state if Acquisition parameters change
                case nameof(SemAcquisitionParameters.Permissions):
                    UpdateState();
                    break;
                case nameof(ModelConstants.TileLayer.Rows):
                case nameof(ModelConstants.TileLayer.Columns):
                    OnPropertyChanged(nameof(ShouldMakeRectBeEnabled));
                    OnPropertyChanged(nameof(MakeRectInfoText));
                    break;
            }
        }

        /// <summary>
        /// Extends the base update by announcing again the properties that depend on edit
        /// permission.
        /// </summary>
        protected override void UpdateState()
        {
            base.UpdateState();

            if (VSAcquisitionParameters != null)
            {
                OnPropertyChanged(nameof(AcquisitionOrderEnabled));
            }

            if (SemAcquisitionParameters != null)
            {
                OnPropertyChanged(nameof(CanEditAcquisitionParameters));
                OnPropertyChanged(nameof(MaximumRunTimeEnabled));
            }

            OnPropertyChanged(nameof(Visibility));
        }

        public TileAcquisitionOrder AcquisitionOrder
        {
            get
            {
                if (TileLayer != null)
                {
                    return TileLayer.TileAcquisitionOrder;
                }

                // MeanderX is the fallback without a tile layer, which also keeps
                // IsAcqOrderAvailAndSpiralOutSelected false then.
                return TileAcquisitionOrder.MeanderX;
            }
            set
            {
                if (TileLayer != null &&
                    AcquisitionOrder != value)
                {

                    // Leaving spiral out clears the rectangle option first, since
                    // ShouldMakeRectBeEnabled allows it only with spiral-out order.
                    if (MakeRectangularTileSet && value != TileAcquisitionOrder.SpiralOut)
                    {
                        MakeRectangularTileSet = false;
                    }

                    TileLayer.TileAcquisitionOrder = value;
                    OnPropertyChanged(nameof(AcquisitionOrder));
                    OnPropertyChanged(nameof(IsAcqOrderAvailAndSpiralOutSelected));
                    OnPropertyChanged(nameof(ShouldMakeRectBeEnabled));
                    OnPropertyChanged(nameof(MakeRectInfoText));
                }
            }
        }

        /// <summary>
        /// Every enum value in declaration order, with no filtering by job type or permission.
        /// </summary>
        public IEnumerable<TileAcquisitionOrder> AvailableAcquisitionOrders =>
            Enum.GetValues(typeof(TileAcquisitionOrder))
            .Cast<TileAcquisitionOrder>();

        public bool AcquisitionOrderEnabled => CanEditAcquisitionParameters;

        public bool IsAcqOrderAvailAndSpiralOutSelected => AcquisitionOrderEnabled &&
            AcquisitionOrder == TileAcquisitionOrder.SpiralOut;

        public bool Visibility => SemAcquisitionParameters != null;

        /// <summary>
        /// TileLayer is dereferenced only after the spiral-out check passes, which needs a tile
        /// layer, so a null layer gives false. A 3×1 tile set also gives false.
        /// </summary>
        public bool ShouldMakeRectBeEnabled => TerminateByTimeChecked &&
                                   IsAcqOrderAvailAndSpiralOutSelected &&
                                   (TileLayer.Rows != 1 && TileLayer.Columns != 1);

        public bool MakeRectangularTileSet
        {
            // False when no early termination parameters exist.
            get => EarlyTerminationParameters != null &&
                EarlyTerminationParameters.MakeRectangularTileSet;

            set
            {
                if (EarlyTerminationParameters != null)
                {
                    EarlyTerminationParameters.MakeRectangularTileSet = value;
                }

                // Raised even when nothing was stored, so the UI re-reads the model value.
                OnPropertyChanged(nameof(MakeRectangularTileSet));
            }
        }

        /// <summary>
        /// Editable only while some tiles are still unacquired.
        /// </summary>
        public bool MaximumRunTimeEnabled =>
            TileLayer != null &&
            !TileLayer.AllTilesAreAcquired;

        public Dwell MaximumRunTime
        {
            // Wraps the stored TimeSpan in a Dwell, or gives Dwell.Zero without parameters; null
            // assignments are ignored.
            get => EarlyTerminationParameters != null ?
                new Dwell(EarlyTerminationParameters.MaximumRunTime) :
                Dwell.Zero;

            set
            {
                if (value != null && EarlyTerminationParameters != null)
                {
                    EarlyTerminationParameters.MaximumRunTime = value.GetTimeSpan();
                }

                OnPropertyChanged(nameof(MaximumRunTime));
            }
        }

        public bool TerminateByTimeChecked
        {
            get => EarlyTerminationParameters != null && EarlyTerminationParameters.TerminateBasedOnTime;
            set
            {
                if (EarlyTerminationParameters != null)
                {
                    EarlyTerminationParameters.TerminateBasedOnTime = value;
                }

                // ShouldMakeRectBeEnabled and MakeRectInfoText both depend on this flag.
                OnPropertyChanged(nameof(TerminateByTimeChecked));
                OnPropertyChanged(nameof(ShouldMakeRectBeEnabled));
                OnPropertyChanged(nameof(MakeRectInfoText));
            }
        }

        /// <summary>
        /// The spiral-out and run-time check comes second and overwrites the grid-shape message, so
        /// a 1-row set with time termination off reports the spiral-out requirement; an empty
        /// string means every prerequisite holds.
        /// </summary>
        public string MakeRectInfoText
        {
            get
            {
                var msg = String.Empty;
                if(TileLayer != null && (TileLayer.Columns == 1 || TileLayer.Rows == 1))
                {
                    msg = "This feature is not supported for a tile set with 1 row or 1 column.";
                }
                if(!TerminateByTimeChecked || !IsAcqOrderAvailAndSpiralOutSelected)
                {
                    msg = "Spiral out acquisition order and maximum run time must be selected in order to use this feature.";
                }
                return msg;
            }
        }
    }
}
