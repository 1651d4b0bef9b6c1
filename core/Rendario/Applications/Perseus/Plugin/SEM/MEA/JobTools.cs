namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// The plug-in's help with the host's jobs, which the job screens are handed.
    /// </summary>
    public class JobTools
    {
    }
}
