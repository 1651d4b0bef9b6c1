using Plugin.SEM.Infrastructure.Shared;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// A project's settings of the plug-in; a change of the VolumeScope job settings is raised under its name.
    /// </summary>
    public class SemProjectSettings : BindableBase
    {
        public SemProjectSettings()
        {
            VsJobSettings.PropertyChanged += (sender, e) => OnPropertyChanged(e.PropertyName);
        }

        public VsJobSettings VsJobSettings { get; } = new VsJobSettings();
    }
}
