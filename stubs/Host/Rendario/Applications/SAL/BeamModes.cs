// Replacement for the maker's microscope abstraction layer: a list of beam modes.
using System.Collections.Generic;

namespace Rendario.Applications.SAL
{
    public class BeamModes : List<IBeamModeDescription>, IBeamModes
    {
    }
}
