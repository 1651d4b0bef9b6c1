// Replacement for the maker's plug-in interfaces: a tab that a plug-in adds to the z-stack browser.
using System;

namespace Rendario.Applications.Perseus.Plugin.Interfaces.Controls
{
    public interface IZStackBrowserTabContent
    {
        string TargetHeader { get; }

        Guid PluginGuid { get; }

        System.Windows.Controls.Control Control { get; }
    }
}
