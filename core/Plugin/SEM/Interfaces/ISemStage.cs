using System;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The stage, with the cryo sample plane: the tilt at which the sample's surface is level.
    /// </summary>
    public interface ISemStage
    {
        bool IsSamplePlaneSet { get; }

        Angle SamplePlaneTilt { get; }

        bool CanRestoreSamplePlane { get; }

        Position CurrentMechanicalPosition { get; }

        void SetSamplePlane();

        void UnsetSamplePlane();

        void RestoreSamplePlane();

        Position MechanicalToStage(Position mechanical);

        event EventHandler<SamplePlaneChangedEventArgs> SamplePlaneChanged;

        event EventHandler<EventArgs<bool>> CanRestoreSamplePlaneChanged;

        event EventHandler<StagePositionChangedEventArgs> CurrentMechanicalPositionChanged;
    }
}
