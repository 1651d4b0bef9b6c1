/*
 * Static flags shared by every caller: the SBFI job's start, run, stop and stop type, and the
 * aligning and test-acquire runs. Each starts at false or None, and setting a new value raises
 * that flag's ValueChanged.
 */
namespace Plugin.SEM.Infrastructure.PublicStates
{
    /// <summary>
    /// The states of the plug-in's jobs, which every view shows.
    /// </summary>
    public static class S
    {
        public static StateFlag<bool> SBFIJob_CanStart { get; } = new StateFlag<bool>(false);

        public static StateFlag<bool> SBFIJob_IsRunning { get; } = new StateFlag<bool>(false);

        public static StateFlag<bool> SBFIJob_IsStopping { get; } = new StateFlag<bool>(false);

        public static StateFlag<StopType> SBFIJob_StopType { get; } = new StateFlag<StopType>(StopType.None);

        public static StateFlag<bool> AligningOfSingleEnergyIsRunning { get; } = new StateFlag<bool>(false);

        public static StateFlag<bool> TestAcquireIsRunning { get; } = new StateFlag<bool>(false);
    }
}
