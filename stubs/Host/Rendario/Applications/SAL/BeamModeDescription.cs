// Replacement for the maker's microscope abstraction layer: a beam mode with its name.
namespace Rendario.Applications.SAL
{
    public class BeamModeDescription : IBeamModeDescription
    {
        public BeamModeDescription(string description, BeamMode mode)
        {
            Description = description;
            Mode = mode;
        }

        public string Description { get; }

        public BeamMode Mode { get; }
    }
}
