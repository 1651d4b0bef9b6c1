using Rendario.Applications.SAL;
using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces.EventArgs
{
    /// <summary>
    /// New limits of one of a beam's values.
    /// </summary>
    public class LimitsChangeEventArgs<T> : System.EventArgs
    {
        public LimitsChangeEventArgs(BeamType beamType, Limits<T> limits)
        {
            BeamType = beamType;
            Limits = limits;
        }

        public BeamType BeamType { get; }

        public Limits<T> Limits { get; }
    }
}
