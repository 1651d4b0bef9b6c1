/*
 * Sets the beam's horizontal field width, moves the stage when the parameters hold a position,
 * copies the image that the chosen quad shows for the beam, and adds it to the project as an image
 * layer named "Snapshot". The field of view is centred where the stage reports itself after any
 * move, sized by the parameters' width and height, and turned by the beam's scan rotation. That
 * rectangle is also written back into the parameters. Only an InvalidOperationException becomes a
 * Failed result carrying its message; any other exception leaves Process uncaught.
 */
using System;
using Maps.Common.PerseusBase;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Sets the beam's field width, moves the stage when a position is given, and takes the quad's image into the
    /// project as an image layer; its field of view is where the stage stands, turned with the scan.
    /// </summary>
    public class SnapshotJob : Job
    {
        private readonly SnapshotJobParameters parameters;
        private readonly JobTools jobTools;

        public SnapshotJob(SnapshotJobParameters parameters, JobTools jobTools)
        {
            this.parameters = parameters;
            this.jobTools = jobTools;
        }

        public override void Process()
        {
            var microscopeManager = jobTools.MicroscopeManager;
            var beamType = parameters.BeamType;
            // The same no-correction setting is used for the move and for reading the position
            // back, so both are in the same frame.
            var noCorrection = SemPositionParameters.GetAcquisitionNoCorrection(beamType);
            try
            {
                microscopeManager.SetHfw(beamType, new Rendario.Common.Quantities.Length(parameters.Width.GetValue(LinearUnit.Meters)), false);
                if (parameters.Position != null)
                {
                    microscopeManager.Stage.MoveTo(parameters.Position, noCorrection);
                }
                // A null image is turned into an InvalidOperationException, so it ends in the same
                // Failed result as other invalid-operation errors.
                var image = microscopeManager.Imaging.CopyImageFromXTUI(beamType, jobTools.DisplayShowing(beamType, parameters.Quad.Index))
                    ?? throw new InvalidOperationException("The quad shows no image of the beam.");
                // The stage is read after the move, so the rectangle's centre is where the stage
                // actually stopped.
                var stage = microscopeManager.Stage.GetCurrentStagePosition(noCorrection);
                // A missing stage coordinate counts as 0 m. The height comes from the parameters,
                // not from the image.
                var fov = new FovRectangle(stage.X?.Meters ?? 0, stage.Y?.Meters ?? 0, parameters.Width.GetValue(LinearUnit.Meters),
                    parameters.Height.GetValue(LinearUnit.Meters), microscopeManager.GetScanRotationDeg(beamType));
                jobTools.AddImageLayer(image, "Snapshot", fov);
                // Set only on success, so a failed run leaves the previous field of view in the
                // parameters.
                parameters.Fov = fov;
                Result = new JobResult(JobResultsEnum.Success);
            }
            catch (InvalidOperationException e)
            {
                Result = new JobResult(JobResultsEnum.Failed, e.Message);
            }
        }
    }
}
