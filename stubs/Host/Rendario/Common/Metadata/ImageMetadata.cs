// Replacement for the maker's metadata library: what an image records of the microscope's state.
namespace Rendario.Common.Metadata
{
    public class ImageMetadata
    {
        public StageSettings StageSettings { get; set; }

        public ScanSettings ScanSettings { get; set; }

        public OpticsSettings Optics { get; set; }
    }
}
