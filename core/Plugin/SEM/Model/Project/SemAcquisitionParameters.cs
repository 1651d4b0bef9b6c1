using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// How a tile set is acquired. Each change raises PropertyChanged with the property's name; a change inside
    /// VsAcquisitionParameters raises "VsAcquisitionParameters." and the inner name, and a change of what the
    /// data's size depends on also raises "DataSizeParameterChanged".
    /// </summary>
    public class SemAcquisitionParameters : SemAcquisitionParametersNoExtDep, ISemAcquisitionParameters
    {
        /// <summary>Names of the tile layer's and the reduced area's properties that the tile-set pages compare the
        /// names of model changes with.</summary>
        public const string TileLayer = nameof(TileLayer), Permissions = nameof(Permissions), Rows = nameof(Rows),
            Columns = nameof(Columns), Tiles = nameof(Tiles), Location = nameof(Location), IsUsed = nameof(IsUsed);

        /// <summary>Names of the energy levels' and the processing's properties, likewise.</summary>
        public const string NumberOfEnergyLevels = nameof(NumberOfEnergyLevels), UsedEnergyPositions = nameof(UsedEnergyPositions),
            NumberOfFramesString = nameof(NumberOfFramesString), ReferenceNumberOfFrames = nameof(ReferenceNumberOfFrames),
            ProcessAfterAcquisition = nameof(ProcessAfterAcquisition), Deconvolution = nameof(Deconvolution);

        public SemAcquisitionParameters()
            : this(BeamType.Electron)
        {
        }

        public SemAcquisitionParameters(BeamType beamType)
        {
            BeamType = beamType;
            Hfw = new Length(100, LinearUnit.Micrometers);
            DwellTime = new Dwell(1, TimeUnit.MicroSeconds);
            ScanResolution = new ScanResolution(768, 512);
            LineIntegration = 1;
            ScanInterlacing = 1;
            VsAcquisitionParameters = new VsAcquisitionParameters(this);
            foreach (var info in AutofunctionsHelper.All)
            {
                var definition = new AutofunctionDefinition(info);
                definition.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(AutofunctionsDefinitions));
                AutofunctionsDefinitions.Add(definition);
            }
            VsAcquisitionParameters.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(VsAcquisitionParameters) + "." + e.PropertyName);
        }

        public BeamType BeamType { get => Get<BeamType>(); set => Set(value); }

        void IAcquisitionParameters.CopyFrom(IAcquisitionParameters other)
        {
            CopyFrom((ISemAcquisitionParameters)other);
        }

        /// <summary>The factor by which the microscope's field width was corrected when the tile set was acquired.</summary>
        public double HfwCorrectionMultiplier { get; set; } = 1;

        /// <summary>The scan-rotation offset that the microscope applied when the tile set was acquired, or null.</summary>
        public Rendario.Common.Quantities.Angle ScanRotationCorrectionOffset { get; set; }

        /// <summary>A copy to acquire with, which the acquisition may change.</summary>
        public SemAcquisitionParameters ToAQSettings()
        {
            var copy = new SemAcquisitionParameters();
            copy.CopyFrom(this);
            return copy;
        }

        /// <summary>Takes the other tile set's beam, scan, job, energy levels and VolumeScope settings.</summary>
        public void CopyFrom(ISemAcquisitionParameters other)
        {
            BeamType = other.BeamType;
            Hfw = other.Hfw;
            DwellTime = other.DwellTime;
            ScanResolution = other.ScanResolution;
            LineIntegration = other.LineIntegration;
            ScanInterlacing = other.ScanInterlacing;
            CurrentJobType = other.CurrentJobType;
            TemplateVacuumMode = other.TemplateVacuumMode;
            IsSelectedForAcquisition = other.IsSelectedForAcquisition;
            MeaSettings.CopyFrom(other.MeaSettings);
            ((VsAcquisitionParameters)VsAcquisitionParameters).CopyFrom(other.VsAcquisitionParameters);
        }

        public AcquisitionType AcquisitionType { get => Get<AcquisitionType>(); set => Set(value); }

        public Length Hfw { get => Get<Length>(); set => Set(value); }

        public Dwell DwellTime
        {
            get => Get<Dwell>();
            set
            {
                if (Set(value))
                {
                    OnPropertyChanged("DataSizeParameterChanged");
                }
            }
        }

        public ScanResolution ScanResolution
        {
            get => Get<ScanResolution>();
            set
            {
                if (Set(value))
                {
                    OnPropertyChanged("DataSizeParameterChanged");
                }
            }
        }

        public uint LineIntegration { get => Get<uint>(); set => Set(value); }

        public uint ScanInterlacing { get => Get<uint>(); set => Set(value); }

        public bool IsSelectedForAcquisition { get => Get<bool>(); set => Set(value); }

        public bool IsFocusStackEnabled => FocusSettings.FocusStackingData.IsFocusStackEnabled;

        public FocusSettings FocusSettings { get; } = new FocusSettings();

        /// <summary>One for each autofunction that a tile set may run; a change of one raises AutofunctionsDefinitions.</summary>
        public IList<IAutofunctionDefinition> AutofunctionsDefinitions { get; } = new List<IAutofunctionDefinition>();

        IEnumerable<IAutofunctionDefinition> ISemAcquisitionParameters.AutofunctionsDefinitions => AutofunctionsDefinitions;

        /// <summary>The lists of tiles that the user picked for the autofunctions.</summary>
        public ICollection<ISelectedTileList> AutofunctionSelectedTilesLists { get; } = new List<ISelectedTileList>();

        /// <summary>The centre of the grid's first tile on the stage, in meters.</summary>
        public DoublePair Tile00Center { get; set; } = new DoublePair();

        public IReducedAreaParameters ReducedAreaParameters { get; } = new ReducedAreaParameters();

        public ProcessingParameters ProcessingParameters { get; } = new ProcessingParameters();

        public IVsAcquisitionParameters VsAcquisitionParameters { get; }

        public IEarlyTerminationParameters EarlyTerminationParameters { get; } = new EarlyTerminationParameters();
    }
}
