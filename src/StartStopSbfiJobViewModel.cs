/*
 * Provides a single Run/Stop SBFI job command whose title, availability and tooltip are derived
 * from shared PublicStates values. Changes to the running, can-start and stopping states all call
 * ResolveSBFIStartabilityAndState, which goes through a RateLimiter. The limiter's Elapsed handler
 * then re-raises the command's CanExecute on the dispatcher and notifies the three computed
 * properties. Starting goes to the job director, while stopping first pauses the job engine
 * adapter and then stops the director.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using Maps.Plugins.Interfaces;
    using Maps.Plugins.Interfaces.Services;
    using Maps.Plugins.ViewModels;
    using global::Plugin.SEM.Infrastructure;
    using global::Plugin.SEM.Infrastructure.Shared;
    using global::Plugin.SEM.Interfaces;
    using System;

    public class StartStopSbfiJobViewModel : BindableBase
    {
        private readonly IDispatcherService dispatcherService;
        private readonly ISemProjectHelper semProjectHelper;
        private readonly ISemJobEngineAdapter mapsJobEngineAdapter;
        /// <summary>
        /// Every state change is routed through this limiter, with its 200 millisecond interval,
        /// rather than refreshing the UI directly.
        /// </summary>
        private readonly RateLimiter rateLimiter = new RateLimiter(TimeSpan.FromMilliseconds(200));

        public StartStopSbfiJobViewModel(IDispatcherService dispatcherService, ISemProjectHelper semProjectHelper, ISemJobEngineAdapter mapsJobEngineAdapter)
        {
            this.dispatcherService = dispatcherService;
            this.semProjectHelper = semProjectHelper;
            this.mapsJobEngineAdapter = mapsJobEngineAdapter;
            this.rateLimiter.Elapsed += this.RateLimiter_Elapsed;

            this.StartStopJobCommand = new MapsCommand(o => this.StartStopSBFIJobExecute(), () => this.CanStartStopJob);
            PublicStates.S.SBFIJob_IsRunning.ValueChanged += this.ResolveSBFIStartabilityAndState;
            PublicStates.S.SBFIJob_CanStart.ValueChanged += this.ResolveSBFIStartabilityAndState;
            PublicStates.S.SBFIJob_IsStopping.ValueChanged += this.ResolveSBFIStartabilityAndState;
        }

        private void RateLimiter_Elapsed(object sender, EventArgs e)
        {
            // Only the CanExecute notification goes through the dispatcher; the property
            // notifications are raised on whatever thread the limiter calls from.
            this.dispatcherService.BeginInvoke(() => this.StartStopJobCommand.RaiseCanExecuteChanged());
            this.OnPropertyChanged(nameof(this.StartStopJobTitle));
            this.OnPropertyChanged(nameof(this.CanStartStopJob));
            this.OnPropertyChanged(nameof(this.StartStopJobTooltip));
        }

        public void ResolveSBFIStartabilityAndState()
        {
            this.rateLimiter.Raise();
        }

        public IMapsCommand StartStopJobCommand { get; }

        /// <summary>
        /// A pending stop counts here only when its stop type is Pause.
        /// </summary>
        private bool CanPause => PublicStates.S.SBFIJob_IsStopping.V && PublicStates.S.SBFIJob_StopType.V == StopType.Pause;

        public string StartStopJobTitle
        {
            get
            {
                // For example, a job that is not running but is stopping with StopType.Pause has
                // CanPause true, so the title reads "Stop SBFI Job".
                if (!PublicStates.S.SBFIJob_IsRunning.V && !this.CanPause)
                {
                    return "Run SBFI Job";
                }

                return "Stop SBFI Job";
            }
        }

        private void StartStopSBFIJobExecute()
        {
            // CanStart is checked first, so when it and IsRunning are both true the command starts
            // rather than stops; CanStartStopJob and the tooltip use the same order.
            if (PublicStates.S.SBFIJob_CanStart.V)
            {
                this.semProjectHelper.Maps.JobDirector.Start();
            }
            else if (PublicStates.S.SBFIJob_IsRunning.V || this.CanPause)
            {
                // The engine adapter is paused before the director is told to stop.
                this.mapsJobEngineAdapter.Pause();
                this.semProjectHelper.Maps.JobDirector.Stop();
            }
        }

        public bool CanStartStopJob
        {
            get
            {
                // Equivalent to CanStart || IsRunning || CanPause; when all three are false the
                // command is disabled.
                if (PublicStates.S.SBFIJob_CanStart.V)
                {
                    return true;
                }
                if (PublicStates.S.SBFIJob_IsRunning.V)
                {
                    return true;
                }
                if (this.CanPause)
                {
                    return true;
                }
                return false;
            }
        }

        public string StartStopJobTooltip
        {
            get
            {
                // A job that is pausing shows the stop tooltip, as its button offers Stop.
                if (PublicStates.S.SBFIJob_CanStart.V)
                {
                    return "Start SBFI job";
                }
                if (PublicStates.S.SBFIJob_IsRunning.V || this.CanPause)
                {
                    return "Stop SBFI job before next tileset";
                }
                // Reached when nothing can start, nothing is running and no pause is pending.
                return "SBFI is not ready";
            }
        }
    }
}
