// Stand-in for the host's plug-in SDK: a shape drawn over the project, such as a tile set's reduced area.
namespace Maps.Plugins.Interfaces
{
    public interface IAnnotationLayer : ILayer
    {
        bool Visible { get; set; }
    }
}
