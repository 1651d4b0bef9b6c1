/*
 * Says whether a reduced area is used, the guid of the annotation layer that marks it, and its
 * location.
 */
using System;
using AutoFunctionLibrarySem.Interfaces.Structures;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class ReducedAreaParameters : BindableBase, IReducedAreaParameters
    {
        public ReducedAreaParameters()
        {
            // Location starts at ReducedAreaLocation(1, 1) rather than null, so it holds a value
            // before anyone sets one.
            Location = new ReducedAreaLocation(1, 1);
        }

        public bool IsUsed { get => Get<bool>(); set => Set(value); }

        public Guid ReducedAreaGuid { get => Get<Guid>(); set => Set(value); }

        public IReducedAreaLocation Location { get => Get<IReducedAreaLocation>(); set => Set(value); }
    }
}
