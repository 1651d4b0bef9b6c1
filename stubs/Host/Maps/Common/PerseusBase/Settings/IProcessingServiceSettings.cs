// Stand-in for the host's common library: where the host reaches the processing service.
namespace Maps.Common.PerseusBase.Settings
{
    public interface IProcessingServiceSettings
    {
        string ServiceAddress { get; set; }

        int ServicePort { get; set; }
    }
}
