namespace Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability
{
    /// <summary>
    /// A preset's detector, by the names that the microscope's user interface gives its type and mode.
    /// </summary>
    public class FakeDetectorSettings
    {
        public string Type { get; set; }

        public string Mode { get; set; }
    }
}
