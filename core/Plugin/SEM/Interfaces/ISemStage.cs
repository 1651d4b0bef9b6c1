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

        /// <summary>Moves the stage to the position in stage coordinates; an axis not given stays.</summary>
        void MoveTo(Position position, SemPositionParameters parameters);

        /// <summary>Forgets the position corrections that aligning found, which the position shown takes in.</summary>
        void ClearUIPositionCorrections();

        void UnsetSamplePlane();

        void RestoreSamplePlane();

        Position MechanicalToStage(Position mechanical);

        /// <summary>The stage's position in stage coordinates, read as the parameters say.</summary>
        Position GetCurrentStagePosition(SemPositionParameters parameters);

        /// <summary>The lowest and highest position of each axis, in stage coordinates.</summary>
        Rendario.Applications.SAL.Limits<Position> TravelLimits { get; }

        event EventHandler<SamplePlaneChangedEventArgs> SamplePlaneChanged;

        event EventHandler<EventArgs<bool>> CanRestoreSamplePlaneChanged;

        event EventHandler<StagePositionChangedEventArgs> CurrentMechanicalPositionChanged;
    }
}
