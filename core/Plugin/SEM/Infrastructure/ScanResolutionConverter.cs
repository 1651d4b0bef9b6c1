/*
 * Edits a scan resolution as "W x H" text; casting to int truncates fractional input toward zero.
 */
using Rendario.Applications.SAL;

namespace Plugin.SEM.Infrastructure
{
    public class ScanResolutionConverter : SizeConverter<ScanResolution>
    {
        protected override ScanResolution Create(double width, double height) => new ScanResolution((int)width, (int)height);

        protected override (double Width, double Height) Size(ScanResolution value) => (value.Width, value.Height);
    }
}
