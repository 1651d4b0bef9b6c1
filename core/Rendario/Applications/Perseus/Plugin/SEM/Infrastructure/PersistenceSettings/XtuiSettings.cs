namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    /// <summary>
    /// Where the microscope's user interface is reached.
    /// </summary>
    public class XtuiSettings
    {
        public string ServiceAddress { get; set; } = "localhost";

        public int ServicePort { get; set; } = 7520;

        /// <summary>The XT UI's user guidance for approaching the sample, and its page to open.</summary>
        public string ApproachWorkflowName { get; set; } = "Sample Approach";

        public string ApproachWorkflowPage { get; set; } = "Start";
    }
}
