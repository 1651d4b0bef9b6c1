/*
 * Holds the child view models shown in the right-hand panel and reports whether the panel is
 * read-only. Assigning a child through the properties below raises a change notification, so
 * bindings pick up the new instance. IsReadonly is re-raised whenever the microscope connection
 * changes.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class RightPanelViewModel : MicroscopeBase
    {

        private readonly ISemProjectHelper semProjectHelper;

        /// <summary>
        /// Unlike the other children, assigning this one raises no change notification.
        /// </summary>
        public SbfiEnabledViewModel SbfiEnabledViewModel { get; set; }

        public bool IsAvailable => true;

        /// <summary>
        /// True when the project helper reports no microtome or the microscope is disconnected;
        /// only connection changes re-raise it.
        /// </summary>
        public bool IsReadonly => !semProjectHelper.IsMicrotomeAvailable() || !MicroscopeIsConnected;

        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);
            // Re-raised after the base handling because IsReadonly depends on the connection
            // state.
            OnPropertyChanged(nameof(IsReadonly));
        }

        public RightPanelViewModel(ISemProjectHelper semProjectHelper, ISemMicroscopeManager microscopeManager, IDispatcherService dispatcherService)
            : base(microscopeManager, dispatcherService)
        {
            this.semProjectHelper = semProjectHelper;
        }

        private SbfiSettingsViewModel sbfiSettingsViewModel;
        /// <summary>
        /// Exposed under the VSJobSettings name while holding an SbfiSettingsViewModel, and the
        /// notification uses that exposed property name.
        /// </summary>
        public SbfiSettingsViewModel VSJobSettingsViewModel
        {
            get { return sbfiSettingsViewModel; }
            set
            {
                sbfiSettingsViewModel = value;
                OnPropertyChanged(nameof(VSJobSettingsViewModel));
            }
        }



        private SbfiProgressViewModel sbfiProgressViewModel;
        public SbfiProgressViewModel SBFIProgressViewModel
        {
            get { return sbfiProgressViewModel; }
            set
            {
                sbfiProgressViewModel = value;
                OnPropertyChanged(nameof(SBFIProgressViewModel));
            }
        }        

        private SlicingPlanViewModel slicingPlanViewModel;
        public SlicingPlanViewModel SlicingPlanViewModel
        {
            get { return slicingPlanViewModel; }
            set
            {
                slicingPlanViewModel = value;
                OnPropertyChanged(nameof(SlicingPlanViewModel));
            }
        }

        private MicrotomeStatusViewModel microtomeStatusViewModel;
        public MicrotomeStatusViewModel MicrotomeStatusViewModel
        {
            get { return microtomeStatusViewModel; }
            set
            {
                microtomeStatusViewModel = value;
                OnPropertyChanged(nameof(MicrotomeStatusViewModel));
            }
        }


    }
}
