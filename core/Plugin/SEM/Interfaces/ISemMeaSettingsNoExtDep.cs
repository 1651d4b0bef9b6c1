namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The part of the energy levels' settings that needs no outside library.
    /// </summary>
    public interface ISemMeaSettingsNoExtDep
    {
        /// <summary>The index of the level whose settings the others follow; -1 for none.</summary>
        int ReferenceEnergyIndex { get; set; }
    }
}
