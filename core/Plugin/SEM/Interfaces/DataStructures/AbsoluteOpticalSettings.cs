namespace Plugin.SEM.Interfaces.DataStructures
{
    /// <summary>
    /// The optics that a job works with; a job that finds them fills them in.
    /// </summary>
    public class AbsoluteOpticalSettings
    {
        /// <summary>In meters.</summary>
        public double? WorkingDistance { get; set; }
    }
}
