/*
 * Shows progress and counters of an SBFI job, read from the current project's job settings, and
 * offers commands to reset the user counters and to abort or stop the job. The settings object is
 * swapped on each project change, with its PropertyChanged handler moved along. Each settings
 * property change is mapped to the display property that formats it. Job engine events and
 * connection changes re-evaluate command availability, and job events also refresh progress. Abort
 * and stop-before-cut are enabled from global job state flags, not from this object's fields.
 */
using System;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Plugin.SEM.Interfaces;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class SbfiProgressViewModel : MicroscopeBase
    {
        private readonly ISemProjectHelper semProjectHelper;
        private readonly ISemJobEngineAdapter mapsJobEngineAdapter;
        private readonly IXtuiParametersSynchronizer xtuiParameterSynchronizer;


        private IVsJobSettings vsJobSettings;

        public IMapsCommand ResetUserNumberOfSlicesPerformedCommand { get; }
        public IMapsCommand ResetUserDepthOfCutsCommand { get; }

        public IMapsCommand AbortJobCommand { get; }
        public IMapsCommand StopBeforeCutCommand { get; }

        public SbfiProgressViewModel(ISemProjectHelper semProjectHelper, ISemJobEngineAdapter mapsJobEngineAdapter, IXtuiParametersSynchronizer xtuiParameterSynchronizer,
                        ISemMicroscopeManager microscopeManager, IDispatcherService dispatcherService)
            : base(microscopeManager, dispatcherService)
        {
            this.semProjectHelper = semProjectHelper;
            this.mapsJobEngineAdapter = mapsJobEngineAdapter;
            this.xtuiParameterSynchronizer = xtuiParameterSynchronizer;

            // The reset commands are enabled only while the microscope is connected, and
            // OnMicroscopeIsConnected re-raises their CanExecute when that changes.
            ResetUserNumberOfSlicesPerformedCommand = new MapsCommand(param =>
            {
                ResetNumberOfSlicesPerformed();
            },
            () => MicroscopeIsConnected, nameof(ResetUserNumberOfSlicesPerformedCommand), false);
            ResetUserDepthOfCutsCommand = new MapsCommand(param =>
            {
                ResetUserDepthOfCuts();
            }, () => MicroscopeIsConnected, nameof(ResetUserDepthOfCutsCommand), false);

            AbortJobCommand = new MapsCommand(AbortJob_Execute, AbortJob_CanExecute, nameof(AbortJobCommand), false);
            StopBeforeCutCommand = new MapsCommand(StopBeforeCut_Execute, StopBeforeCut_CanExecute, nameof(StopBeforeCutCommand), false);

            // Only an adapter that also implements IJobEngine delivers state changes. Without one,
            // RefreshButtons runs only after the abort and stop commands themselves execute.
            if (mapsJobEngineAdapter is IJobEngine jobEngine)
            {
                jobEngine.StateChanged += Job_StateChanged;
            }

            this.semProjectHelper.ApplicationService.CurrentProjectChanged += ApplicationService_CurrentProjectChanged;
            // The settings of a project that is already open are attached, as on a project change;
            // otherwise this only raises defaults, and they are attached when the project changes.
            if (this.semProjectHelper.CurrentProject != null)
            {
                ApplicationService_CurrentProjectChanged(this, EventArgs.Empty);
            }
            // Raises every display property once, so with no project open they show fallback
            // values such as "0 / 0" progress and IsAvailable false. When a project is open, this
            // repeats the notifications already raised by the handler call.
            ReloadProject();
        }

        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);
            ResetUserNumberOfSlicesPerformedCommand.RaiseCanExecuteChanged();
            ResetUserDepthOfCutsCommand.RaiseCanExecuteChanged();
        }

                
        /// <summary>
        /// Null when no settings are attached, while the other counters fall back to 0.
        /// </summary>
        public int? NumberOfSlicesToPerform => vsJobSettings?.NumberOfSlicesToPerform;

        public int UserNumberOfSlicesPerformed => vsJobSettings?.UserNumberOfSlicesPerformed ?? 0;

        public string UserDepthOfCuts_ValueStr
        {
            get
            {
                return FormatDepth(vsJobSettings?.UserDepthOfCuts ?? 0.0);
            }
        }

        public string LastSlicedFeed_ValueStr
        {
            get
            {
                return FormatFeedAxis(vsJobSettings?.FeedLastCuttingPosition ?? 0.0);
            }
        }

        public string SlicingProgress_ValueStr
        {
            get
            {
                var currentSlice = vsJobSettings?.CurrentSliceInSBFIJob ?? 0;
                var total = vsJobSettings?.NumberOfSlicesToPerform ?? 0;
                return FormatSlicingProgress(currentSlice, total);
            }
        }

        private string FormatSlicingProgress(int current, int total)
        {
            return $"{current} / {total}";
        }

        private string FormatFeedAxis(double x)
        {
            // Scales the raw feed value by 1000 for the mm label, with a literal space in the
            // digits, so 0.0012345 gives "1.234 500 mm".
            return $"{(x) * 1000:0.000 000}" + " mm";
        }

        private string FormatDepth(double x)
        {
            // Scales by 1,000,000 for the μm label, so 2.5e-7 gives "0.250 μm".
            return $"{x * 1000000:0.000}" + " μm";
        }

        /// <summary>
        /// Read from the global job state rather than from vsJobSettings.
        /// </summary>
        public bool SBFIJobRunning => PublicStates.S.SBFIJob_IsRunning.V;


        public bool IsAvailable => vsJobSettings != null;

        private void ReloadProject()
        {
            OnPropertyChanged(nameof(NumberOfSlicesToPerform));
            OnPropertyChanged(nameof(UserDepthOfCuts_ValueStr));
            OnPropertyChanged(nameof(UserNumberOfSlicesPerformed));
            OnPropertyChanged(nameof(LastSlicedFeed_ValueStr));
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(SlicingProgress_ValueStr));
        }

        private void Job_StateChanged(object sender, EventArgs e)
        {
            // Progress is re-raised only for events whose sender is an SbfiJob, while the buttons
            // are refreshed for every state change.
            if (sender is SbfiJob)
            {
                OnPropertyChanged(nameof(SlicingProgress_ValueStr));
            }

            RefreshButtons();
        }

        private void ApplicationService_CurrentProjectChanged(object sender, EventArgs e)
        {
            if (vsJobSettings != null)
            {
                vsJobSettings.PropertyChanged -= VsJobSettings_PropertyChanged;
            }

            // This can be null, in which case nothing is subscribed and the display falls back to
            // defaults. The old handler is removed first, so edits in the previous project no
            // longer reach this view.
            vsJobSettings = semProjectHelper.SemProjectSettings.VsJobSettings;
            if (vsJobSettings != null)
            {
                vsJobSettings.PropertyChanged += VsJobSettings_PropertyChanged;
            }

            ReloadProject();
        }

        private void VsJobSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IVsJobSettings.NumberOfSlicesToPerform):
                    OnPropertyChanged(nameof(NumberOfSlicesToPerform));
                    // Progress is re-raised only while a job runs. Edits made between jobs leave
                    // the displayed progress unchanged until the next job event or project change.
                    if (SBFIJobRunning)
                    {
                        OnPropertyChanged(nameof(SlicingProgress_ValueStr));
                    }
                    break;
                case nameof(IVsJobSettings.CurrentSliceInSBFIJob):
                    if (SBFIJobRunning)
                    {
                        OnPropertyChanged(nameof(SlicingProgress_ValueStr));
                    }
                    break;
                case nameof(IVsJobSettings.UserDepthOfCuts):
                    OnPropertyChanged(nameof(UserDepthOfCuts_ValueStr));
                    break;
                case nameof(IVsJobSettings.UserNumberOfSlicesPerformed):
                    OnPropertyChanged(nameof(UserNumberOfSlicesPerformed));
                    break;
                case nameof(IVsJobSettings.FeedLastCuttingPosition):
                    OnPropertyChanged(nameof(LastSlicedFeed_ValueStr));
                    break;
            }
        }

        private void ResetNumberOfSlicesPerformed()
        {
            if (vsJobSettings == null || xtuiParameterSynchronizer == null) return;

            // The write and the sync through xtuiParameterSynchronizer are skipped when the count
            // is already zero.
            if (vsJobSettings.UserNumberOfSlicesPerformed != 0)
            {
                vsJobSettings.UserNumberOfSlicesPerformed = 0;
                xtuiParameterSynchronizer.Update_SampleSlicingStatus();
            }
        }

        private void ResetUserDepthOfCuts()
        {
            if (vsJobSettings == null || xtuiParameterSynchronizer == null) return;

            // Unlike the slice counter, the depth is written and synced even when it is already
            // zero.
            vsJobSettings.UserDepthOfCuts = 0;
            xtuiParameterSynchronizer.Update_SampleSlicingStatus();
        }

        private void AbortJob_Execute(object param)
        {
            // Abort stops the job engine first and then the job director, while stop-before-cut
            // below uses the opposite order.
            mapsJobEngineAdapter.Abort();
            semProjectHelper.Maps.JobDirector.Stop();

            RefreshButtons();
        }

        private void StopBeforeCut_Execute(object param)
        {
            semProjectHelper.Maps.JobDirector.Stop();
            mapsJobEngineAdapter.StopBeforeCut();
            RefreshButtons();
        }

        private void RefreshButtons()
        {
            // Queued through the dispatcher, so CanExecute is re-evaluated there rather than
            // inline on whatever thread raised the job event or ran the command.
            dispatcherService.BeginInvoke(() =>
            {
                AbortJobCommand.RaiseCanExecuteChanged();
                StopBeforeCutCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// True while a stop is under way whose type is not AbortAndSave, so Abort stays enabled
        /// during such a stop.
        /// </summary>
        private bool CanAbort => PublicStates.S.SBFIJob_IsStopping.V && PublicStates.S.SBFIJob_StopType.V != StopType.AbortAndSave;

        private bool AbortJob_CanExecute()
        {
            if (PublicStates.S.SBFIJob_IsRunning.V || CanAbort) return true;
            return false;
        }

        private bool StopBeforeCut_CanExecute()
        {
            // Stop-before-cut is offered only while the running flag is set, not during a stop.
            if (PublicStates.S.SBFIJob_IsRunning.V) return true;
            return false;
        }
    }
}
