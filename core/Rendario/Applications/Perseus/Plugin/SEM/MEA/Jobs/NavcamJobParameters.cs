namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs
{
    /// <summary>
    /// The import of a nav-cam image into the project.
    /// </summary>
    public class NavcamJobParameters
    {
    }
}
