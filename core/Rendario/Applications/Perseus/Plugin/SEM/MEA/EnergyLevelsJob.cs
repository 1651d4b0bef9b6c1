/*
 * Runs the energy-level steps of a tile set for each chosen index in turn. Depending on its flags
 * it sends the level's energy, aligns it with autofunctions, applies its optics, and grabs and
 * saves an image. Process reads the tile set's parameters once, picks one display through
 * JobTools.DisplayShowing and passes it to every step; the creator sets the flags before Process
 * is called. Aligning writes the optics the microscope ended with back into the level, and a later
 * position correction then uses them. Images are saved as grey JPEG files named by the level's
 * rounded voltage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using Rendario.Imaging;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Works through some energy levels of a tile set, one after another, sending each level's energy when asked.
    /// Aligning a level runs the autofunctions chosen for aligning and keeps the optics that they found, with how each
    /// ended; the tile set's aligning folders keep the level's image after aligning and those results. Taking a
    /// level's image grabs the reference quad's display and may save it as the level's final image in the tile set's
    /// folder.
    /// </summary>
    public class EnergyLevelsJob : Job
    {
        private readonly Tileset tileset;
        private readonly JobTools jobTools;

        public EnergyLevelsJob(Tileset tileset, JobTools jobTools, IEnumerable<int> energyIndexes)
        {
            this.tileset = tileset;
            this.jobTools = jobTools;
            // Copied into a list once, so the enumerable is read only here. Each entry indexes
            // MeaSettings.EnergyLevels and must lie within it; otherwise Process ends with an
            // ArgumentOutOfRangeException and Result stays NotFinished.
            EnergyIndexes = energyIndexes.ToList();
        }

        public List<int> EnergyIndexes { get; }

        /// <summary>The autofunctions that run at each level; none when the levels are not aligned.</summary>
        public List<IAutofunctionDefinition> Autofunctions { get; set; } = new List<IAutofunctionDefinition>();

        public bool SendEnergySettings { get; set; }

        /// <summary>Whether the level's optics, with its position shift, are set before its image is taken.</summary>
        public bool DoPositionCorrection { get; set; }

        public bool TakeImage { get; set; }

        public bool SaveFinalImage { get; set; }

        /// <summary>A public state that tells that the job runs, or null.</summary>
        public StateFlag<bool> RunningState { get; set; }

        public override void Process()
        {
            var parameters = tileset.Parameters;
            var beamType = parameters.BeamType;
            // The display that shows the beam, starting from the reference quad; every alignment,
            // optics setting and image of the run uses this one display.
            var quad = jobTools.DisplayShowing(beamType, parameters.VsAcquisitionParameters.ReferenceQuad.QuadIndex);
            // In degrees, needed only to turn a level's optics into settings for position
            // correction.
            var scanRotation = tileset.TileLayer.ScanRotation.Degrees;
            // Set before the try so the finally block always clears it, even when an uncaught
            // exception ends the run.
            RunningState?.Set(true);
            try
            {
                for (var i = 0; i < EnergyIndexes.Count; i++)
                {
                    var level = parameters.MeaSettings.EnergyLevels[EnergyIndexes[i]];
                    if (SendEnergySettings)
                    {
                        jobTools.AcquisitionManager.SetBasicEnergySettings(beamType, level, null);
                    }
                    // An empty list skips aligning, so the level's optics and aligning results
                    // stay as they were.
                    if (Autofunctions.Count > 0)
                    {
                        Align(level, beamType, quad);
                    }
                    // Runs after aligning, so the optics sent here include whatever Align just
                    // read back.
                    if (DoPositionCorrection)
                    {
                        var optics = level.SemMeaEnergyLevelOptics.CreateOpticalSettingsFromISemMeaEnergyLevelSettingParameters(scanRotation, true);
                        jobTools.AcquisitionManager.SetSemEnergyLevelOpticalSettings(optics, beamType, quad);
                    }
                    if (TakeImage)
                    {
                        var image = jobTools.MicroscopeManager.Imaging.CopyImageFromXTUI(beamType, quad);
                        // A null image saves nothing, and the level still counts toward progress.
                        if (SaveFinalImage && image != null)
                        {
                            SaveFinalJpeg(image, level, TilesetSubDirs.AligningTestsAfterAligning, VsVersion.VS2to224);
                        }
                    }
                    // Percent done after each level: with three indexes it reports 33.3, 66.7 and
                    // 100. An empty list reports nothing and still ends in Success.
                    ReportProgress(100.0 * (i + 1) / EnergyIndexes.Count);
                }
                Result = new JobResult(JobResultsEnum.Success);
            }
            catch (OperationCanceledException)
            {
                // Only a cancellation becomes Aborted; other exceptions leave Process with Result
                // unchanged.
                Result = new JobResult(JobResultsEnum.Aborted);
            }
            finally
            {
                RunningState?.Set(false);
            }
        }

        /// <summary>
        /// Runs each alignment autofunction in list order and records its outcome per known
        /// autofunction. It then reads back the optics the microscope ended with and saves an image
        /// and a text summary. Results are cleared first so entries from an earlier alignment of
        /// the same level do not remain.
        /// </summary>
        private void Align(ISemMeaEnergyLevel level, Rendario.Common.Metadata.BeamType beamType, int quad)
        {
            level.SemMeaAligningResults.Clear();
            foreach (var autofunction in Autofunctions)
            {
                AutofunctionResult result;
                try
                {
                    // An InvalidOperationException counts as an error and the next autofunction
                    // still runs; any other exception leaves Align and ends the level's work.
                    jobTools.MicroscopeManager.RunAutofunction(autofunction.Settings.Type, beamType, StopToken);
                    result = AutofunctionResult.ResultStatusOk;
                }
                catch (InvalidOperationException)
                {
                    result = AutofunctionResult.ResultStatusError;
                }
                // Results are keyed by the entry whose DisplayName matches the definition's Name.
                // An autofunction with no match still ran but is not recorded, and a repeated name
                // keeps only its last outcome.
                var info = AutofunctionsHelper.All.FirstOrDefault(candidate => candidate.DisplayName == autofunction.Name);
                if (info != null)
                {
                    level.SemMeaAligningResults[info] = result;
                }
            }
            // Read once after all autofunctions. Only gain, offset and working distance are copied
            // into the level; other fields of the found settings are not kept.
            var found = jobTools.AcquisitionManager.GetSemEnergyLevelSettings(beamType, quad, null);
            level.SemMeaEnergyLevelOptics.Gain = found.SemMeaEnergyLevelOptics.Gain;
            level.SemMeaEnergyLevelOptics.Offset = found.SemMeaEnergyLevelOptics.Offset;
            level.SemMeaEnergyLevelOptics.WorkingDistance = found.SemMeaEnergyLevelOptics.WorkingDistance;
            (level as SemMeaEnergyLevel)?.NotifyAligned();
            var image = jobTools.MicroscopeManager.Imaging.CopyImageFromXTUI(beamType, quad);
            if (image != null)
            {
                // This after-aligning image goes to the Monte Carlo aligning folder for the
                // current version, apart from the folder Process uses for a final image.
                SaveFinalJpeg(image, level, TilesetSubDirs.MonteCarlo_Aligning, VsVersion.Current);
            }
            var results = Directory.CreateDirectory(jobTools.DataStorageSettings.GetTilesetSubDirPath(tileset.TileLayer, TilesetSubDirs.Aligning, VsVersion.Ver2));
            // Writes one line per recorded result as name, colon, outcome into a file named by
            // rounded voltage, e.g. AligningResults_1500V.txt, so aligning the same voltage again
            // overwrites it.
            File.WriteAllLines(Path.Combine(results.FullName, $"AligningResults_{Volts(level)}V.txt"),
                level.SemMeaAligningResults.Select(result => result.Key.DisplayName + ": " + result.Value));
        }

        /// <summary>
        /// Rounds the high voltage to a whole number for file names. Math.Round takes halves to
        /// even, so both 1499.5 and 1500.5 give 1500.
        /// </summary>
        private static int Volts(ISemMeaEnergyLevel level) => (int)Math.Round(level.BeamHighVoltage.RawValue);

        /// <summary>Saves the level's image as its final image in that folder of the tile set, which this makes.</summary>
        private void SaveFinalJpeg(AdornedImage image, ISemMeaEnergyLevel level, TilesetSubDirs subDir, VsVersion version)
        {
            // CreateDirectory also succeeds when the folder exists, so repeated saves reuse it.
            var folder = Directory.CreateDirectory(jobTools.DataStorageSettings.GetTilesetSubDirPath(tileset.TileLayer, subDir, version));
            SaveJpeg(image, Path.Combine(folder.FullName, DataStorageSettings.GetAligningFinalImageFilename(Volts(level), ".jpg")));
        }

        /// <summary>
        /// Writes a grey image as a 24-bit JPEG by copying each pixel value into the blue, green
        /// and red bytes of its row.
        /// </summary>
        private static void SaveJpeg(AdornedImage image, string path)
        {
            using (var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                // One row buffer, a full stride long, is reused for all rows, and bytes past 3 ×
                // width stay zero as padding. A width of 5 gives 15 pixel bytes in a 16-byte
                // stride, because GDI+ rounds strides up to a multiple of four.
                var row = new byte[data.Stride];
                for (var y = 0; y < image.Height; y++)
                {
                    for (var x = 0; x < image.Width; x++)
                    {
                        row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = image.Pixels[y * image.Width + x];
                    }
                    // Copies a full stride to Scan0 plus y strides, so row y lands at its own
                    // offset.
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
                }
                // Unlocking before Save commits the written bytes to the bitmap.
                bitmap.UnlockBits(data);
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }
    }
}
