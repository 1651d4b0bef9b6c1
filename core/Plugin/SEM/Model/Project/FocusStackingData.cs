namespace Plugin.SEM.Model.Project
{
    public class FocusStackingData
    {
        public int NumberOfPlanes { get; set; } = 1;
    }
}
