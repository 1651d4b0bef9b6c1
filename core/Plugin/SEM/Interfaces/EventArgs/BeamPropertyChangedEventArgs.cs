using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces.EventArgs
{
    /// <summary>
    /// A beam's new value of one of its properties.
    /// </summary>
    public class BeamPropertyChangedEventArgs<T> : System.EventArgs
    {
        public BeamPropertyChangedEventArgs(BeamType beamType, T data)
        {
            BeamType = beamType;
            Data = data;
        }

        public BeamType BeamType { get; }

        public T Data { get; }
    }
}
