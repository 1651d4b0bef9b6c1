using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The part of a tile set's parameters that needs no outside library.
    /// </summary>
    public abstract class SemAcquisitionParametersNoExtDep : BindableBase, ISemAcquisitionParametersNoExtDep
    {
        public JobType CurrentJobType { get => Get<JobType>(); set => Set(value); }

        /// <summary>Whether the tile set was made by the host rather than by this plug-in's user.</summary>
        public bool IsMapsTileset { get => Get<bool>(); set => Set(value); }

        /// <summary>The vacuum of the template that the tile set was made from.</summary>
        public VacuumMode TemplateVacuumMode { get => Get<VacuumMode>(); set => Set(value); }

        public ISemMeaSettingsCheckable MeaSettings { get; } = new SemMeaSettings();
    }
}
