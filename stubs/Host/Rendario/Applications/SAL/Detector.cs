// Replacement for the maker's microscope abstraction layer: a detector as a display uses it.
namespace Rendario.Applications.SAL
{
    public class Detector
    {
        public Detector()
        {
        }

        public Detector(DetectorType detType, string name)
        {
            DetType = detType;
            Name = name;
        }

        public DetectorType DetType { get; set; }

        public string Name { get; }

        public DetectorMode Detectormode { get; set; }

        /// <summary>The detector kinds by their names in the microscope's interface.</summary>
        public static class Types
        {
            public const DetectorType DETECTOR_ETD = DetectorType.ETD;
        }
    }
}
