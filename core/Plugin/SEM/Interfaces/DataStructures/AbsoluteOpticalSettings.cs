using System.Text;

namespace Plugin.SEM.Interfaces.DataStructures
{
    /// <summary>
    /// The optics that a job works with; a job that finds them fills them in. A value not set is null.
    /// </summary>
    public class AbsoluteOpticalSettings
    {
        /// <summary>In percent.</summary>
        public double? Contrast { get; set; }

        /// <summary>In percent.</summary>
        public double? Brightness { get; set; }

        /// <summary>In meters.</summary>
        public double? WorkingDistance { get; set; }

        public DoublePair SourceTilt { get; set; }

        public DoublePair LensAlignment { get; set; }

        public DoublePair StigmatorCenteringX { get; set; }

        public DoublePair StigmatorCenteringY { get; set; }

        public DoublePair Stigmator { get; set; }

        /// <summary>The beam shift, in meters, in the stage's frame.</summary>
        public DoublePair PositionShift { get; set; }

        /// <summary>One line per setting: its name and value, or "-" when it is not set.</summary>
        public string MakeInfo()
        {
            var info = new StringBuilder();
            void Add(string name, object value) => info.AppendLine($"{name}: {value ?? "-"}");
            string Pair(DoublePair pair) => pair == null ? null : $"{pair.X:0.000}, {pair.Y:0.000}";
            Add("Contrast", Contrast);
            Add("Brightness", Brightness);
            Add("Working distance", WorkingDistance);
            Add("Source tilt", Pair(SourceTilt));
            Add("Lens alignment", Pair(LensAlignment));
            Add("Stigmator centering X", Pair(StigmatorCenteringX));
            Add("Stigmator centering Y", Pair(StigmatorCenteringY));
            Add("Stigmator", Pair(Stigmator));
            Add("Position shift", Pair(PositionShift));
            return info.ToString().TrimEnd();
        }
    }
}
