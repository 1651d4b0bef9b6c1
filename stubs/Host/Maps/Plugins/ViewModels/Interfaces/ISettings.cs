// Stand-in for the host's plug-in SDK: a page of the host's settings dialog. The host imports the stored
// settings, lets the user edit, reads IsValid and IsDirty when AreSettingsChanged fires, then applies.
using System;

namespace Maps.Plugins.ViewModels.Interfaces
{
    public interface ISettings
    {
        event EventHandler AreSettingsChanged;

        bool IsValid { get; }

        bool IsDirty { get; }

        void ImportSettings();

        void RefreshSettings();

        ApplySettingsResult Apply();
    }
}
