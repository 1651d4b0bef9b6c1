namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// The names of a tile layer's grid in its metadata and its changes.
    /// </summary>
    public static class SemMetadataConstants
    {
        public const string Columns = nameof(Columns), Rows = nameof(Rows);
    }
}
