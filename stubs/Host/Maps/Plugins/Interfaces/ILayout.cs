// Stand-in for the host's plug-in SDK: an arrangement of the host's panels.
namespace Maps.Plugins.Interfaces
{
    public interface ILayout
    {
    }
}
