namespace Plugin.SEM.Interfaces.Enums
{
    /// <summary>
    /// The chamber's vacuum, for which a template is made.
    /// </summary>
    public enum VacuumMode
    {
        HighVacuum,
        LowVacuum,
        Environmental,
    }
}
