using System;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The plug-in's identity: tile layers whose PluginGuid is this one carry the plug-in's parameters.
    /// </summary>
    public static class PluginGuidHolder
    {
        public static Guid Guid { get; } = new Guid("5e3b2f7a-9c41-4d1e-8a6b-2f0c7d9e4a13");
    }
}
