namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// How a serial block-face job is asked to stop.
    /// </summary>
    public enum StopType
    {
        None,
        Pause,
        StopBeforeCut,
        AbortAndSave,
        Abort,
    }
}
