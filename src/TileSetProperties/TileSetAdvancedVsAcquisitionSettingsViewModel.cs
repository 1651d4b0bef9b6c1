/*
 * Backs the advanced VS acquisition settings of the selected tile set: the detector choice, the
 * every-Nth-cut interval and an electron dose text. Model changes arrive in OnModelChanged. A tile
 * layer or job type change first rebuilds the detector dictionary from the microscope, then
 * ReadFromModel picks the selection from the reference quad's stored detector, falling back to
 * ETD. The chosen detector is kept in a private field and written back into the first enabled quad
 * through the Detector setter. Changes to any dose input only raise a change event for
 * ElectronDose, which is recomputed from the model each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendario.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Model.Project;
using MapsConstants = Maps.Plugins.Constants;
using Detector = Rendario.Applications.SAL.Detector;
using DetectorType = Rendario.Applications.SAL.DetectorType;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
    public class TileSetAdvancedVsAcquisitionSettingsViewModel :
        Manager.SemTilesetBase
    {
        /// <summary>
        /// Used only by InitializeDetectors to ask the imaging service which detectors the
        /// microscope offers.
        /// </summary>
        private readonly ISemMicroscopeManager semMicroscopeManager;
        public TileSetAdvancedVsAcquisitionSettingsViewModel(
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
            this.semMicroscopeManager = semMicroscopeManager;
            // Registers the nested VS parameter and MEA settings objects by their property names
            // with the base class; OnModelChanged has cases for their properties (Quads,
            // NumberOfEnergyLevels, UsedEnergyPositions) next to the top-level ones.
            RegisterForEventsFrom<IVsAcquisitionParameters>(
                ModelConstants.SemAcquisitionParameters.VsAcquisitionParameterPropertyName);
            RegisterForEventsFrom<ISemMeaSettingsCheckable>(
                ModelConstants.SemAcquisitionParameters.MeaSettingsPropertyName);
        }

        /// <summary>
        /// Null when no acquisition parameters are loaded; ReadFromModel relies on Visibility
        /// having ruled out missing top-level parameters before dereferencing it.
        /// </summary>
        private IVsAcquisitionParameters VSAcquisitionParameters =>
            SemAcquisitionParameters?.VsAcquisitionParameters;

        /// <summary>
        /// Chooses the displayed detector from the model, then raises change events through
        /// OnCurrentLayerSet; it runs right after InitializeDetectors, so it works on a freshly
        /// built dictionary.
        /// </summary>
        private void ReadFromModel()
        {
            if (Visibility)
            {
                var storedDetector = VSAcquisitionParameters.ReferenceQuad.Detector;

                // When the dictionary is unset or has no entry of the stored detector's type, it
                // is rebuilt with the stored detector appended, so a selection the microscope no
                // longer reports can still be shown.
                if (AvailableDetectors == null ||
                    AvailableDetectors.All(d => d.Key.DetType != storedDetector?.DetType))
                {
                    var detectors = new List<Detector>();

                    if (AvailableDetectors != null)
                    {
                        detectors.AddRange(AvailableDetectors.Keys);
                    }

                    if (storedDetector != null)
                    {
                        detectors.Add(storedDetector);
                    }

                    // ToDictionary throws on a duplicate key; the type check above ensures no
                    // existing key shares the appended detector's type.
                    AvailableDetectors = CreateDetectorsWithCustomNames(detectors);
                    OnPropertyChanged(nameof(AvailableDetectors));
                }

                // Matching is by DetType, not by instance, so the dictionary's own key becomes the
                // selection; with no match FirstOrDefault yields a default pair whose Key is null.
                detector = AvailableDetectors.FirstOrDefault(x => x.Key.DetType == storedDetector?.DetType).Key;
                // If no ETD entry exists either, the selection stays null.
                if (detector == null)
                {
                    // Default to ETD
                    detector = AvailableDetectors.FirstOrDefault(
                        x => x.Key.DetType == Detector.Types.DETECTOR_ETD).Key;
                }
            }
            else
            {
                // A hidden panel (standard job with at most one energy level) has no selected
                // detector.
                detector = null;
            }

            OnCurrentLayerSet();
        }

        /// <summary>
        /// If we want to expand the number of displayed properties, insert them here at .
        /// </summary>
        private void OnCurrentLayerSet()
        {
            // Detector and AcquireEveryNthCut read from the parameters, so they are announced only
            // when parameters exist; the three below cope with a null model themselves.
            if (SemAcquisitionParameters != null)
            {
                OnPropertyChanged(nameof(Detector));
                OnPropertyChanged(nameof(SomeDetectorIsAvailable));
                OnPropertyChanged(nameof(AcquireEveryNthCut));
            }

            OnPropertyChanged(nameof(Visibility));
            OnPropertyChanged(nameof(CanUseEveryNthCut));
            OnPropertyChanged(nameof(IsUseEveryNthCutEnabled));
        }

        /// <summary>
        /// Both switches run for every change: the first keeps detector and interval state in step,
        /// the second refreshes the dose text, and TileLayer hits both.
        /// </summary>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);
            switch (propertyName)
            {
                case nameof(TileLayer):
                case nameof(SemAcquisitionParameters.CurrentJobType):
                    // For changing the imaging session to MIMPS, re-initialize the detector list.
                    InitializeDetectors();
                    // Order matters: ReadFromModel looks up the stored detector in the dictionary
                    // InitializeDetectors just built.
                    ReadFromModel();
                    break;
                // It might be possible to do all these things faster for the specific properties,
                // but this is very easy and safe.
                case nameof(ModelConstants.IQuadDefinition.Quads):
                    // The selection follows the first enabled quad; with no enabled quad, or one
                    // whose detector type is not offered, it is cleared.
                    detector = null;
                    var quad = VSAcquisitionParameters.Quads.FirstOrDefault(
                        y => y.Enabled);

                    var firstDetector = quad?.Detector;
                    if (firstDetector != null)
                    {
                        detector = AvailableDetectors.FirstOrDefault(
                                    x => x.Key.DetType == firstDetector.DetType).Key;
                    }

                    break;
                // Only the detector list is rebuilt here; the selection is not re-read.
                case nameof(SemAcquisitionParameters.VsAcquisitionParameters):
                    InitializeDetectors();
                    break;
                // IsUseEveryNthCutEnabled depends on the used energy levels, so both interval
                // flags are announced again.
                case nameof(ModelConstants.ISemMeaSettingsCheckable.NumberOfEnergyLevels):
                case nameof(ModelConstants.ISemMeaSettingsCheckable.UsedEnergyPositions):
                    OnPropertyChanged(nameof(CanUseEveryNthCut));
                    OnPropertyChanged(nameof(IsUseEveryNthCutEnabled));
                    break;
            }

            // Each of these properties is an input of CalculateElectronDose.
            switch (propertyName)
            {
                case nameof(TileLayer):
                case nameof(ModelConstants.ISemAcquisitionParameters.DwellTime):
                case nameof(ModelConstants.ISemAcquisitionParameters.TileHfw):
                case nameof(ModelConstants.ISemAcquisitionParameters.TilePixelWidth):
                case nameof(SemAcquisitionParameters):
                case nameof(SemAcquisitionParameters.LineIntegration):
                case nameof(SemAcquisitionParameters.NumberOfFramesString):
                case nameof(SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels):
                case nameof(SemAcquisitionParameters.MeaSettings.UsedEnergyLevels):
                case nameof(ModelConstants.ISemMeaEnergyLevel.BeamCurrent):
                case nameof(ModelConstants.ISemMeaSettings.UseNumberOfFrames):
                    RefreshElectronDoseInfo();
                    break;
            }
        }

        /// <summary>
        /// Initializes the list of available detectors from Microscope Manager.
        /// Only used when we enter the acquire page VS view (MIMPS).
        /// </summary>
        private void InitializeDetectors()
        {
            // Stays null when the microscope is disconnected, when no parameters are loaded or
            // when the query throws, which gives an empty dictionary below.
            IList<Detector> availableDetectors = null;

            try
            {
                if (MicroscopeIsConnected && SemAcquisitionParameters != null)
                {
                    var detectors = semMicroscopeManager.Imaging
                        .GetAvailableDetectors(
                            SemAcquisitionParameters.BeamType,
                            SemAcquisitionParameters.CurrentJobType,
                            SemAcquisitionParameters.VsAcquisitionParameters.ReferenceQuad.QuadIndex);

                    availableDetectors = detectors.ToList();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the panel falls back to no detectors
                // instead of failing the model update.
                Log.Error(this, "Exception thrown when trying to get available detectors.", ex);
            }

            // The assigned dictionary is never null, so SomeDetectorIsAvailable simply reports
            // false after a failure.
            AvailableDetectors = CreateDetectorsWithCustomNames(availableDetectors);
            OnPropertyChanged(nameof(AvailableDetectors));
            OnPropertyChanged(nameof(SomeDetectorIsAvailable));
        }

        /// <summary>
        /// We show nicer names for the detectors in the VS view.
        /// </summary>
        /// <param name="detectors"></param>
        /// <returns></returns>
        private static IDictionary<Detector, string> CreateDetectorsWithCustomNames(
            IEnumerable<Detector> detectors)
        {
            // Keys are the detectors themselves and values their VS display names; a null input
            // gives an empty dictionary, and ToDictionary throws if one detector appears twice.
            return detectors?.ToDictionary(d => d, d => d.VsName()) ??
                new Dictionary<Detector, string>();
        }

        /// <summary>
        /// Lookups in this class match entries by DetType rather than by key equality.
        /// </summary>
        public IDictionary<Detector, string> AvailableDetectors { get; set; }

        public bool SomeDetectorIsAvailable => AvailableDetectors != null &&
                                               AvailableDetectors.Count != 0;

        /// <summary>
        /// Written directly by ReadFromModel and the Quads case, bypassing the setter, so reading
        /// the model does not write the detector back into a quad.
        /// </summary>
        private Detector detector;

        public Detector Detector
        {
            get => detector;
            set
            {
                // Null values and repeats are ignored; otherwise the detector is stored on the
                // first enabled quad before the field is updated.
                if (detector != value && value != null)
                {
                    // With no quad enabled, only the selection is kept.
                    VSAcquisitionParameters.Quads
                        .FirstOrDefault(x => x.Enabled)?.Detector = value;

                    detector = value;
                }
            }
        }

        /// <summary>
        /// Visible for any non-standard job type, or for a standard job with more than one energy
        /// level: Standard with 2 levels shows, Standard with 1 does not.
        /// </summary>
        public bool Visibility =>
            SemAcquisitionParameters != null &&
            (SemAcquisitionParameters.CurrentJobType != JobType.Standard ||
             SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels > 1);

        public uint AcquireEveryNthCut
        {
            // Defaults to 1 (every cut) when no VS parameters exist.
            get => (uint?)VSAcquisitionParameters?.AcquireEveryNthCut ?? 1;

            set
            {
                if (VSAcquisitionParameters != null)
                {
                    // Can't go lower than 1
                    // since we do the device setup at the beginning of the job.
                    if (value > 0)
                    {
                        VSAcquisitionParameters.AcquireEveryNthCut = (int)value;
                    }

                    // Raised even when zero was rejected, so a bound control snaps back to the
                    // stored value.
                    OnPropertyChanged(nameof(AcquireEveryNthCut));
                }
            }
        }

        /// <summary>
        /// Only VsAcquisition jobs use the interval; null parameters give false.
        /// </summary>
        public bool CanUseEveryNthCut =>
            SemAcquisitionParameters?.CurrentJobType == JobType.VsAcquisition;

        /// <summary>
        /// Requires exactly one used energy level; with null parameters the lifted comparison with
        /// 1 is false.
        /// </summary>
        public bool IsUseEveryNthCutEnabled =>
            SemAcquisitionParameters?.MeaSettings.NumberOfUsedEnergyLevels == 1;

        /// <summary>
        /// Force a refresh of the information text screen
        /// </summary>
        private void RefreshElectronDoseInfo() => OnPropertyChanged(nameof(ElectronDose));

        public string ElectronDose
        {
            get
            {
                // One decimal place: a dose of 24.97 becomes "25.0 e/nm²".
                return string.Format("{0:F1} e/nm²", CalculateElectronDose());
            }
        }

        /// <summary>
        /// Returns 0 when any input is missing. Otherwise per pass dose = current × dwell / (pixel
        /// size² × e), times the sum over used levels of frames × line integration. Example: HFW
        /// 1e-5 m over 1000 px gives 10 nm pixels; current 1e-10 and dwell 1e-6 give 1e-16 / (100 ×
        /// 1.602e-19) ≈ 6.24; two levels with frames off and line integration 2 give 4 passes,
        /// about 24.97.
        /// </summary>
        private double CalculateElectronDose()
        {
            if (TileLayer == null ||
                VSAcquisitionParameters == null ||
                SemAcquisitionParameters == null ||
                SemAcquisitionParameters.MeaSettings == null ||
                SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel == null)
            {
                return 0;
            }

            // Formula: Dose = NumberOfFrames * LineAverage * BeamCurrent * DT / (TileHFW / NumberOfPixels)^2 
            var lineAverage = SemAcquisitionParameters.LineIntegration;
            // A divisor of 1, so it leaves each level's count unchanged.
            var framesPerTile = 1d;

            // A pixel width of 0 is treated as 1 so the division cannot be by zero.
            var pixelSizeNM = 1e9 * TileLayer.TileHfw.Meters / (TileLayer.TilePixelWidth == 0 ? 1 : TileLayer.TilePixelWidth);
            var beamCurrent = SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel.BeamCurrent.RawValue;
            var dwellTime = SemAcquisitionParameters.DwellTime.RawValue;
            var pixelSizeSquared = pixelSizeNM * pixelSizeNM;
            var elementaryCharge = 1.602E-19;
            var doseMultiplicationProduct = (beamCurrent * dwellTime) / (pixelSizeSquared * elementaryCharge);
            double numberOfFrames = 0;
            // An empty list of used levels leaves the count, and so the dose, at 0.
            foreach (var meaEnergyLevel in SemAcquisitionParameters.MeaSettings.UsedEnergyLevels)
            {
                // Without UseNumberOfFrames each level counts as a single frame.
                var levelFrames = (SemAcquisitionParameters.MeaSettings.UseNumberOfFrames ?
                                        meaEnergyLevel.NumberOfFrames :
                                        1) *
                                        lineAverage /
                                        framesPerTile;
                numberOfFrames += levelFrames;
            }

            return numberOfFrames * doseMultiplicationProduct;
        }
    }
}
