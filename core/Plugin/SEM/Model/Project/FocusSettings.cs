namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// How a tile set focuses; with a focus stack, each tile is taken at several focal planes.
    /// </summary>
    public class FocusSettings
    {
        public FocusStackingData FocusStackingData { get; } = new FocusStackingData();
    }
}
