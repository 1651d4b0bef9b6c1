using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class SemMeaSettings : ISemMeaSettingsCheckable
    {
        public int ReferenceNumberOfFrames { get; set; } = 1;
    }
}
