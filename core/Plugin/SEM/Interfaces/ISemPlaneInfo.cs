namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// One acquired plane (cut) of a tile set.
    /// </summary>
    public interface ISemPlaneInfo
    {
        int PlaneIndex { get; }

        /// <summary>Whether the plane is registered to the next one when the stack is aligned.</summary>
        bool IsBoundToNext { get; set; }
    }
}
