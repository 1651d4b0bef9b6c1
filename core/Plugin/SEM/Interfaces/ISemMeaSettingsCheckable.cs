namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How an acquisition is taken at its energy levels.
    /// </summary>
    public interface ISemMeaSettingsCheckable
    {
        int ReferenceNumberOfFrames { get; set; }
    }
}
