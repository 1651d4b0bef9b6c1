namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How the processing service moves a plane's images onto the previous plane's.
    /// </summary>
    public enum RegistrationTransformations
    {
        None,
        Translation,
    }
}
