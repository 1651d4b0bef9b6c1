// Stand-in for the host program: the project's image data; the caller says whether a navigation alignment exists.
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class ImageData : IImageDataService
    {
        public bool HasNavigationImageAlignment { get; set; }

        public bool NavigationImageAlignmentExists()
        {
            return HasNavigationImageAlignment;
        }

        public void ClearNavigationImageAlignment()
        {
            HasNavigationImageAlignment = false;
        }
    }
}
