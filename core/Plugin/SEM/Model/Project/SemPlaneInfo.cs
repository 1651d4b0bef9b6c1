using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class SemPlaneInfo : ISemPlaneInfo
    {
        public SemPlaneInfo(int planeIndex)
        {
            PlaneIndex = planeIndex;
            IsBoundToNext = true;
        }

        public int PlaneIndex { get; }

        public bool IsBoundToNext { get; set; }
    }
}
