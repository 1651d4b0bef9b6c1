using AutoFunctionLibrarySem.Interfaces.Structures;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>A reduced area as the shares of the frame's width and height.</summary>
    public class ReducedAreaLocationConverter : SizeConverter<IReducedAreaLocation>
    {
        protected override IReducedAreaLocation Create(double width, double height) => new ReducedAreaLocation(width, height);

        protected override (double Width, double Height) Size(IReducedAreaLocation value) => (value.Width, value.Height);
    }
}
