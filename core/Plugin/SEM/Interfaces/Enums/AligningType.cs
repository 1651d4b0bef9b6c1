namespace Plugin.SEM.Interfaces.Enums
{
    /// <summary>
    /// When an autofunction runs. The list's modes are spelled in several ways across the screens: the first tile
    /// is Brief, every tile Local (and Align in the aligning dialog), the scheduled tiles Once, and a list of tiles
    /// that the user picked CustomTileList.
    /// </summary>
    public enum AligningType
    {
        WithCurrentMicroscopeStatus,
        Brief,
        Local,
        Once,
        CustomTileList,
        Regular,
        OnceDuringClosedHotStage,
        RegularDuringClosedHotStage,
        Both,
        FirstTile = Brief,
        BriefContrastBrightness = Brief,
        EveryTile = Local,
        LocalContrastBrightness = Local,
        Align = Local,
        Scheduled = Once,
        OnceContrastBrightness = Once,
        ManualTilesList = CustomTileList,
    }
}
