namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The plug-in's settings of one project.
    /// </summary>
    public class SemProjectSettings
    {
        public VsJobSettings VsJobSettings { get; } = new VsJobSettings();
    }
}
