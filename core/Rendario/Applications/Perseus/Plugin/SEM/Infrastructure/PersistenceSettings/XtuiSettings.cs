namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    /// <summary>
    /// Where the microscope's user interface is reached.
    /// </summary>
    public class XtuiSettings
    {
        public string ServiceAddress { get; set; } = "localhost";

        public int ServicePort { get; set; } = 7520;
    }
}
