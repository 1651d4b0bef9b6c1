namespace Plugin.SEM.Interfaces.Enums
{
    public enum AcquisitionType
    {
        Standard,
    }
}
