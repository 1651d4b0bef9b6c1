using AutoFunctionLibrarySem.Interfaces.Types;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// How a tile set focuses: at a fixed working distance, by the autofunction, or interpolated between focus
    /// points; with a focus stack, each tile is taken at several focal planes.
    /// </summary>
    public class FocusSettings : BindableBase, IFocusSettings
    {
        public FocusSettings()
        {
            FixedFocusValue = Length.Empty;
        }

        public FocusStrategy CurrentFocusStrategy { get => Get<FocusStrategy>(); set => Set(value); }

        public Length FixedFocusValue { get => Get<Length>(); set => Set(value); }

        /// <summary>Where the fixed focus was measured.</summary>
        public Position FixedFocusPosition { get => Get<Position>(); set => Set(value); }

        /// <summary>Whether the sample plane is known, so that the focus may follow it.</summary>
        public bool FocalPlaneAvailable { get => Get<bool>(); set => Set(value); }

        public bool UseFocalPlane { get => Get<bool>(); set => Set(value); }

        public FocusInterpolationData FocusInterpolationData { get; } = new FocusInterpolationData();

        public FocusStackingData FocusStackingData { get; } = new FocusStackingData();
    }
}
