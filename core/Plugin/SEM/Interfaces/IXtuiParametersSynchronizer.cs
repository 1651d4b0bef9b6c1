namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Keeps the microscope's user interface (XT UI) in step with the plug-in.
    /// </summary>
    public interface IXtuiParametersSynchronizer
    {
        /// <summary>Shows the project's slicing counters in the XT UI.</summary>
        void Update_SampleSlicingStatus();
    }
}
