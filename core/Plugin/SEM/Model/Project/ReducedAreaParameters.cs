using System;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class ReducedAreaParameters : BindableBase, IReducedAreaParameters
    {
        public bool IsUsed { get => Get<bool>(); set => Set(value); }

        public Guid ReducedAreaGuid { get => Get<Guid>(); set => Set(value); }
    }
}
