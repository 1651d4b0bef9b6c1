/*
 * Takes one preview image per tile and adds each to the project through JobTools.AddImageLayer,
 * placed by the tile's centre, the preview's field width and the scan rotation. Settings are read
 * before any move so the finally block can restore field width and stage however the run ends. A
 * cancellation between tiles gives Aborted, and a display showing no beam gives Failed with its
 * message.
 */
using System;
using Maps.Common.PerseusBase;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs.JobsParameters;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Takes a preview of each tile: the microscope goes to the energy level when one is given, to the preview's
    /// field width and optics, and the stage to the tile's centre; the quad's image goes into the project as an
    /// image layer. With ReturnToOriginalSettings the field width and the stage go back afterwards.
    /// </summary>
    public class PreviewTilesJob : Job
    {
        private readonly PreviewTilesJobParameters parameters;
        private readonly JobTools jobTools;

        public PreviewTilesJob(PreviewTilesJobParameters parameters, JobTools jobTools)
        {
            this.parameters = parameters;
            this.jobTools = jobTools;
        }

        public override void Process()
        {
            var microscope = jobTools.MicroscopeManager;
            var beamType = parameters.BeamType;
            // The same no-correction parameters read and set the stage, so the restored position
            // is in the frame it was read in.
            var noCorrection = SemPositionParameters.GetAcquisitionNoCorrection(beamType);
            var originalHfw = microscope.GetHfw(beamType);
            var originalPosition = microscope.Stage.GetCurrentStagePosition(noCorrection);
            var width = parameters.PreviewSettings.Hfw.GetValue(LinearUnit.Meters);
            var resolution = parameters.PreviewSettings.ScanResolution;
            // Height follows the scan's aspect ratio: a 100 µm width at 1536 × 1024 gives about
            // 66.7 µm.
            var height = width * resolution.Height / resolution.Width;
            try
            {
                if (parameters.EnergyLevel != null)
                {
                    jobTools.AcquisitionManager.SetBasicEnergySettings(beamType, parameters.EnergyLevel, parameters.OpticalSettings);
                }
                microscope.SetHfw(beamType, new Rendario.Common.Quantities.Length(width), false);
                for (var i = 0; i < parameters.Tiles.Count; i++)
                {
                    // Checked before each tile, so a stop takes effect between tiles and the
                    // current tile finishes first.
                    StopToken.ThrowIfCancellationRequested();
                    var tile = parameters.Tiles[i];
                    microscope.Stage.MoveTo(new Position(tile.CenterX, tile.CenterY), noCorrection);
                    // The display is chosen again for each tile, starting from the parameters'
                    // quad.
                    var image = microscope.Imaging.CopyImageFromXTUI(beamType, jobTools.DisplayShowing(beamType, parameters.Quad.Index))
                        ?? throw new InvalidOperationException("The quad shows no image of the beam.");
                    jobTools.AddImageLayer(image, $"Preview {tile.Index.X},{tile.Index.Y}",
                        new FovRectangle(tile.CenterX, tile.CenterY, width, height, parameters.ScanRotation));
                    ReportProgress(100.0 * (i + 1) / parameters.Tiles.Count);
                }
                Result = new JobResult(JobResultsEnum.Success);
            }
            catch (OperationCanceledException)
            {
                Result = new JobResult(JobResultsEnum.Aborted);
            }
            catch (InvalidOperationException e)
            {
                Result = new JobResult(JobResultsEnum.Failed, e.Message);
            }
            finally
            {
                // Runs after success, abort and failure alike; an exception not caught above still
                // restores first and then leaves Process.
                if (parameters.ReturnToOriginalSettings)
                {
                    microscope.SetHfw(beamType, new Rendario.Common.Quantities.Length(originalHfw.Meters), false);
                    microscope.Stage.MoveTo(originalPosition, noCorrection);
                }
            }
        }
    }
}
