/*
 * Mirrors the manager's IsConnected into MicroscopeIsConnected for derived view models. The
 * constructor reads the initial value and subscribes to IsConnectedChanged. Each later change is
 * re-read on the dispatcher, announced through OnPropertyChanged, and then passed to
 * OnMicroscopeIsConnected. OnDispose removes the subscription again.
 */
using System;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Base of the view models that follow the microscope's connection. The constructor calls no virtual member.
    /// </summary>
    public abstract class MicroscopeBase : DisposableBinadbleBase
    {
        protected readonly ISemMicroscopeManager microscopeManager;
        protected readonly IDispatcherService dispatcherService;

        protected MicroscopeBase(ISemMicroscopeManager microscopeManager, IDispatcherService dispatcherService)
        {
            this.microscopeManager = microscopeManager;
            this.dispatcherService = dispatcherService;
            // A null manager is allowed. The property then keeps its default false and nothing is
            // subscribed, and OnDispose repeats the same null check.
            if (microscopeManager != null)
            {
                microscopeManager.IsConnectedChanged += MicroscopeManager_IsConnectedChanged;
                // Read once so the value is right before the first change event. Derived classes
                // get no OnMicroscopeIsConnected call for this initial value.
                MicroscopeIsConnected = microscopeManager.IsConnected;
            }
        }

        public bool MicroscopeIsConnected { get; private set; }

        protected virtual void OnMicroscopeIsConnected(bool isConnected)
        {
        }

        private void MicroscopeManager_IsConnectedChanged(object sender, EventArgs e)
        {
            // The event may arrive on any thread. The value is re-read inside the dispatched
            // action, so it is the state current when the action runs, not when the event fired.
            dispatcherService.BeginInvoke(() =>
            {
                MicroscopeIsConnected = microscopeManager.IsConnected;
                OnPropertyChanged(nameof(MicroscopeIsConnected));
                OnMicroscopeIsConnected(MicroscopeIsConnected);
            });
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing && microscopeManager != null)
            {
                microscopeManager.IsConnectedChanged -= MicroscopeManager_IsConnectedChanged;
            }
            base.OnDispose(disposing);
        }
    }
}
