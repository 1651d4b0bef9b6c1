// Stand-in for the host's licensing service.
namespace Maps.Licensing.Interfaces
{
    public interface ILicenseService
    {
        ILicense GetLicense(LicenseOptionName option);
    }
}
