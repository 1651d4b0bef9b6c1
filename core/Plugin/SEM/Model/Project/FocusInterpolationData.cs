using Rendario.Applications.Perseus.Base.Types;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// Up to three focus points: the working distance in meters found at each stage location. A point without
    /// a location is not set.
    /// </summary>
    public class FocusInterpolationData
    {
        public Position StageLocation1 { get; set; }

        public Position StageLocation2 { get; set; }

        public Position StageLocation3 { get; set; }

        public double WorkingDistance1 { get; set; }

        public double WorkingDistance2 { get; set; }

        public double WorkingDistance3 { get; set; }
    }
}
