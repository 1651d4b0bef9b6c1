// Stand-in for the host's licensing service: the options a licence may hold.
namespace Maps.Licensing.Interfaces
{
    public enum LicenseOptionName
    {
        AutomatedAcquisitions,
        FastScan,
        TileGridManagement,
        ExtensibilityAccessLevel,
        AFAB,
        Advanced,
    }
}
