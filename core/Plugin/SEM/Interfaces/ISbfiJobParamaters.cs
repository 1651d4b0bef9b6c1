namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Marks the parameters of a serial block-face job.
    /// </summary>
    public interface ISbfiJobParamaters
    {
    }
}
