namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The processing service's progress on the project's tile layers.
    /// </summary>
    public interface IProcessingStatusService
    {
    }
}
