namespace Plugin.SEM.Datastructures.Enums
{
    /// <summary>
    /// The layout of a tile set's folders: as they are now, or as the second VolumeScope version (2 to 2.24) laid them out.
    /// </summary>
    public enum VsVersion
    {
        Current,
        Ver2,
        VS2to224,
    }
}
