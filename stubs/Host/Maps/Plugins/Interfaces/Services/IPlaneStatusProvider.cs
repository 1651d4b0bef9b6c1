// Stand-in for the host's plug-in SDK: what tells the z-stack browser the status of its shown plane.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IPlaneStatusProvider
    {
        event EventHandler StatusUpdated;

        PlaneStatus GetPlaneStatus();
    }
}
