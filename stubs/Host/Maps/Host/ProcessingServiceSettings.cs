// Stand-in for the host program: the processing service's address, on this machine.
using Maps.Common.PerseusBase.Settings;

namespace Maps.Host
{
    public class ProcessingServiceSettings : IProcessingServiceSettings
    {
        public string ServiceAddress { get; set; } = "localhost";

        public int ServicePort { get; set; } = 8080;
    }
}
