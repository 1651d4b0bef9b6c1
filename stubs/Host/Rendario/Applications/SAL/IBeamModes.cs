// Replacement for the maker's microscope abstraction layer: the beam modes that a column offers.
using System.Collections.Generic;

namespace Rendario.Applications.SAL
{
    public interface IBeamModes : IEnumerable<IBeamModeDescription>
    {
    }
}
