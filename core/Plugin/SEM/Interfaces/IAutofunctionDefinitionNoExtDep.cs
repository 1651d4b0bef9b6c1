using System;
using Plugin.SEM.Interfaces.Autofunctions;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// An autofunction of a tile set and when it runs: when aligning the energies, on the first tile, on every
    /// tile, at the scheduled tiles, or on a list of tiles that the user picked.
    /// </summary>
    public interface IAutofunctionDefinitionNoExtDep
    {
        string Name { get; }

        IAutofunctionDescription AutofunctionDescription { get; }

        bool AlignSelected { get; set; }

        bool BriefSelected { get; set; }

        bool LocalSelected { get; set; }

        bool OnceSelected { get; set; }

        Guid? SelectedTilesListGuid { get; set; }
    }
}
