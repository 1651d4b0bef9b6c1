namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// The states of the plug-in's serial block-face job, which every view shows.
    /// </summary>
    public class PublicStates
    {
        public static PublicStates S { get; } = new PublicStates();

        public StateFlag<bool> SBFIJob_CanStart { get; } = new StateFlag<bool>(false);

        public StateFlag<bool> SBFIJob_IsRunning { get; } = new StateFlag<bool>(false);

        public StateFlag<bool> SBFIJob_IsStopping { get; } = new StateFlag<bool>(false);

        public StateFlag<StopType> SBFIJob_StopType { get; } = new StateFlag<StopType>(StopType.None);
    }
}
