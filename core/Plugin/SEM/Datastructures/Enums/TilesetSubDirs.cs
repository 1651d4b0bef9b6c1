namespace Plugin.SEM.Datastructures.Enums
{
    /// <summary>
    /// The folders that a tile set keeps its data in.
    /// </summary>
    public enum TilesetSubDirs
    {
        Aligning,
        MonteCarlo_Aligning,
        AligningTestsAfterAligning,
    }
}
