namespace Plugin.SEM.Interfaces.Autofunctions
{
    /// <summary>
    /// What an autofunction is, by its name.
    /// </summary>
    public interface IAutofunctionDescription
    {
        string DisplayName { get; }
    }
}
