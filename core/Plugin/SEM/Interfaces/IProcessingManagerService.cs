namespace Plugin.SEM.Interfaces
{
    public interface IProcessingManagerService
    {
        bool UseProcessingService { get; set; }
    }
}
