// Stand-in for the host program: the licence service, which grants no licence.
using Maps.Licensing.Interfaces;

namespace Maps.Host
{
    public class LicenseService : ILicenseService
    {
        public ILicense GetLicense(LicenseOptionName option)
        {
            return new License();
        }

        private class License : ILicense
        {
            public bool IsActivated => false;
        }
    }
}
