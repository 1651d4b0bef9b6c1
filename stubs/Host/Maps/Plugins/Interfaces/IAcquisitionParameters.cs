// Stand-in for the host's plug-in SDK: the acquisition parameters that a plug-in keeps with a tile layer.
namespace Maps.Plugins.Interfaces
{
    public interface IAcquisitionParameters
    {
        /// <summary>Takes the other layer's parameters.</summary>
        void CopyFrom(IAcquisitionParameters other);
    }
}
