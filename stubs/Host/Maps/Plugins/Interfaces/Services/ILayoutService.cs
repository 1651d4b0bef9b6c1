// Stand-in for the host's plug-in SDK: switches the host's panel layout.
namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayoutService
    {
        ILayout DefaultLayout { get; }

        ILayout VolumeScopeLayout { get; }

        void SwitchToLayout(ILayout layout);
    }
}
