// Stand-in for the microscope's stage: its mechanical position and the cryo sample plane.
using System;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemStage : ISemStage
    {
        private Angle? lastSamplePlaneTilt;
        private Position currentMechanicalPosition = new Position(new Length(0), new Length(0), new Length(0), new Angle(0), new Angle(0), new Angle(0));

        public bool IsSamplePlaneSet { get; private set; }

        public Angle SamplePlaneTilt { get; private set; }

        public bool CanRestoreSamplePlane => !IsSamplePlaneSet && lastSamplePlaneTilt.HasValue;

        public Position CurrentMechanicalPosition
        {
            get => currentMechanicalPosition;
            set
            {
                currentMechanicalPosition = value;
                CurrentMechanicalPositionChanged?.Invoke(this, new StagePositionChangedEventArgs(value));
            }
        }

        public event EventHandler<SamplePlaneChangedEventArgs> SamplePlaneChanged;

        public event EventHandler<EventArgs<bool>> CanRestoreSamplePlaneChanged;

        public event EventHandler<StagePositionChangedEventArgs> CurrentMechanicalPositionChanged;

        /// <summary>The simulated stage keeps no position corrections, so there are none to forget.</summary>
        public void ClearUIPositionCorrections()
        {
        }

        /// <summary>Stage coordinates become mechanical ones by putting the sample plane's tilt back.</summary>
        public void MoveTo(Position position, SemPositionParameters parameters)
        {
            var current = CurrentMechanicalPosition;
            var tilt = position.AT.HasValue ? new Angle(position.AT.Value.Degrees + (IsSamplePlaneSet ? SamplePlaneTilt.Degrees : 0)) : current.AT;
            CurrentMechanicalPosition = new Position(position.X ?? current.X, position.Y ?? current.Y, position.Z ?? current.Z, position.R ?? current.R, tilt, position.BT ?? current.BT);
        }

        public void SetSamplePlane()
        {
            ChangePlane(true, currentMechanicalPosition.AT ?? new Angle(0));
        }

        public void UnsetSamplePlane()
        {
            lastSamplePlaneTilt = SamplePlaneTilt;
            ChangePlane(false, new Angle(0));
        }

        public void RestoreSamplePlane()
        {
            if (CanRestoreSamplePlane)
            {
                ChangePlane(true, lastSamplePlaneTilt.Value);
            }
        }

        /// <summary>
        /// Stage coordinates are the mechanical ones, measured in the sample plane when it is set: its tilt is
        /// taken off the mechanical tilt.
        /// </summary>
        public Position MechanicalToStage(Position mechanical)
        {
            var tilt = (mechanical.AT ?? currentMechanicalPosition.AT ?? new Angle(0)).Degrees - (IsSamplePlaneSet ? SamplePlaneTilt.Degrees : 0);
            return new Position(mechanical.X, mechanical.Y, mechanical.Z, mechanical.R, new Angle(tilt), mechanical.BT);
        }

        /// <summary>The simulated stage applies no calibrated corrections.</summary>
        public Position GetCurrentStagePosition(SemPositionParameters parameters)
        {
            return MechanicalToStage(CurrentMechanicalPosition);
        }

        public Rendario.Applications.SAL.Limits<Position> TravelLimits { get; } = new Rendario.Applications.SAL.Limits<Position>(
            new Position(new Length(-55e-3), new Length(-55e-3), new Length(0), new Angle(-180), new Angle(-10), new Angle(0)),
            new Position(new Length(55e-3), new Length(55e-3), new Length(65e-3), new Angle(180), new Angle(60), new Angle(0)));

        private void ChangePlane(bool isSet, Angle tilt)
        {
            IsSamplePlaneSet = isSet;
            SamplePlaneTilt = tilt;
            SamplePlaneChanged?.Invoke(this, new SamplePlaneChangedEventArgs(isSet));
            CanRestoreSamplePlaneChanged?.Invoke(this, new EventArgs<bool>(CanRestoreSamplePlane));
        }
    }
}
