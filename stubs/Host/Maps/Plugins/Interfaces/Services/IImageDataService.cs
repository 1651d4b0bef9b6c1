// Stand-in for the host's plug-in SDK: the project's image data, with the alignment of its navigation images.
namespace Maps.Plugins.Interfaces.Services
{
    public interface IImageDataService
    {
        bool NavigationImageAlignmentExists();

        void ClearNavigationImageAlignment();
    }
}
