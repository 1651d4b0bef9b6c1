/*
 * Exposes a close command for a plugin panel, and running that command raises the Closed event so
 * subscribers can react.
 */
using System;

using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class PluginPanelViewModel : ViewModelBase
    {
        public PluginPanelViewModel(IServiceLocator serviceFactory)
        {
            CloseCommand = new MapsCommand(param =>
            {
                Close();
            }, nameof(CloseCommand));
        }

        public IMapsCommand CloseCommand { get; }

        private void Close()
        {
            OnClosed();
        }

        public event EventHandler Closed;
        private void OnClosed()
        {
            // The null-conditional invoke skips raising when no handler is attached, so closing
            // with no subscribers does nothing.
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
