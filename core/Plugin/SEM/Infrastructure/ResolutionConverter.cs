/*
 * Edits an image resolution as "W x H" text. Parsed doubles are truncated to int, so "1024.9 x
 * 768" becomes 1024 by 768.
 */
using AutoFunctionLibrarySem.Infrastructure.Structures;
using AutoFunctionLibrarySem.Interfaces.Structures;

namespace Plugin.SEM.Infrastructure
{
    public class ResolutionConverter : SizeConverter<IImageResolution>
    {
        protected override IImageResolution Create(double width, double height) => new ImageResolution((int)width, (int)height);

        protected override (double Width, double Height) Size(IImageResolution value) => (value.Width, value.Height);
    }
}
