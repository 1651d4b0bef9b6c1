using System.ComponentModel;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Plugin.SEM.Interfaces
{
    public interface ISemAcquisitionParameters : INotifyPropertyChanged
    {
        BeamType BeamType { get; }

        Length Hfw { get; set; }

        Dwell DwellTime { get; set; }

        ScanResolution ScanResolution { get; set; }

        ISemMeaSettingsCheckable MeaSettings { get; }

        IVsAcquisitionParameters VsAcquisitionParameters { get; }
    }
}
