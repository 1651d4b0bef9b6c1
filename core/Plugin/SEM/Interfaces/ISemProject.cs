namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The slicing job's settings of a project.
    /// </summary>
    public interface ISemProject
    {
        /// <summary>The cuts still to make; null when not set.</summary>
        int? NumberOfSlicesToPerform { get; set; }
    }
}
