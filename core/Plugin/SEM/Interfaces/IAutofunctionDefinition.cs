using System;
using AutoFunctionLibrarySem.Interfaces.Settings;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// An autofunction of a tile set with its settings and the reduced area that it images.
    /// </summary>
    public interface IAutofunctionDefinition : IAutofunctionDefinitionNoExtDep
    {
        ISettings Settings { get; }

        Guid? ReducedAreaGuid { get; }

        /// <summary>Tells that the settings changed.</summary>
        void NotifyChanged();
    }
}
