/*
 * Maps each kind of job parameters to a runnable job. For the energy-level kinds it configures the
 * one EnergyLevelsJob class differently per kind: which indexes it visits and whether it sends
 * energies, aligns, corrects position, and takes and saves images. JobTools calls TryCreateJob
 * when the host's director turns to a job, so a null result means the plug-in leaves that job
 * alone. Fill_SemTileLayerAcquisitionJobParameters must run on acquisition parameters before they
 * reach TryCreateJob, since only a filled Tileset makes a job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.SEM.Infrastructure.PublicStates;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs.JobsParameters;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Makes the job that the parameters describe.
    /// </summary>
    public class JobFactory
    {
        /// <summary>
        /// Throws an ArgumentException whenever TryCreateJob gives null, including for null
        /// parameters, since no type pattern matches null.
        /// </summary>
        public Job CreateJobFromParameters(object parameters, JobTools jobTools)
        {
            return TryCreateJob(parameters, jobTools) ?? throw new ArgumentException("No job is made from " + parameters?.GetType().Name + ".");
        }

        /// <summary>
        /// The job that the parameters describe, or null when the plug-in makes none of them: the SBFI job has an
        /// engine of its own, and a tile set's acquisition is the plug-in's only once it is filled in.
        /// </summary>
        public Job TryCreateJob(object parameters, JobTools jobTools)
        {
            switch (parameters)
            {
                // Cases are tried in order; the autofunctions job receives only the microscope
                // manager, not the whole JobTools.
                case AutofunctionsJobParameters autofunctions:
                    return new AutofunctionsJob(autofunctions, jobTools.MicroscopeManager);
                case SnapshotJobParameters snapshot:
                    return new SnapshotJob(snapshot, jobTools);
                case PreviewTilesJobParameters preview:
                    return new PreviewTilesJob(preview, jobTools);
                case AlignEnergyJobParameters alignEnergy:
                    // A one-element index list aligns just that level, and the public state marks
                    // the single alignment as running while Process works.
                    return new EnergyLevelsJob(alignEnergy.Tileset, jobTools, new[] { alignEnergy.EnergyIndex })
                    {
                        // Only autofunctions marked for aligning run; with none selected, the job
                        // only sends the level's energy.
                        SendEnergySettings = true,
                        Autofunctions = alignEnergy.Autofunctions.Where(autofunction => autofunction.AlignSelected).ToList(),
                        RunningState = S.AligningOfSingleEnergyIsRunning,
                    };
                case AlignEnergiesJobParameters alignEnergies:
                    // Visits every used level in index order with the same aligning autofunctions,
                    // but sets no running state.
                    return new EnergyLevelsJob(alignEnergies.Tileset, jobTools, UsedIndexes(alignEnergies.Tileset.Parameters))
                    {
                        SendEnergySettings = true,
                        Autofunctions = alignEnergies.Autofunctions.Where(autofunction => autofunction.AlignSelected).ToList(),
                    };
                case ReadIllustrationImageJobParameters illustration:
                    // Takes an image at each listed level without aligning, since Autofunctions
                    // keeps its empty default.
                    return new EnergyLevelsJob(illustration.Tileset, jobTools, illustration.ListOfEnergyIndexesToCreateIllustrationImages)
                    {
                        SendEnergySettings = illustration.SendEnergySettings,
                        DoPositionCorrection = illustration.DoPositionCorrection,
                        TakeImage = true,
                        SaveFinalImage = illustration.SaveFinalImage,
                    };
                // The guard sends acquisitions without a tile set to the default case, so they
                // return null.
                case SemTilelayerAcquisitionJobParameters acquisition when acquisition.Tileset != null:
                    // Autofunctions are the ones Fill chose, either the run-once ones or none.
                    // Position correction follows the tile set's ApplyAlignments setting, and each
                    // level's image is saved.
                    return new EnergyLevelsJob(acquisition.Tileset, jobTools, acquisition.EnergyIndexes)
                    {
                        Autofunctions = acquisition.Autofunctions,
                        SendEnergySettings = true,
                        DoPositionCorrection = acquisition.Tileset.Parameters.MeaSettings.ApplyAlignments,
                        TakeImage = true,
                        SaveFinalImage = true,
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Makes the tile set ready to acquire at each used energy level; with autofunctions, those that the tile set
        /// runs once run before each level's image.
        /// </summary>
        public void Fill_SemTileLayerAcquisitionJobParameters(SemTilelayerAcquisitionJobParameters parameters, bool withAutofunctions)
        {
            // Builds the tile set anew from the parameters on each call.
            parameters.Tileset = parameters.TileLayer.PrepareInternalTilesetObjectForAligningEnergies(parameters.Parameters, false);
            // Cleared first so that filling twice does not repeat indexes.
            parameters.EnergyIndexes.Clear();
            parameters.EnergyIndexes.AddRange(UsedIndexes(parameters.Parameters));
            // Picks the run-once autofunctions rather than the aligning ones, so the acquisition
            // job runs a different selection than the align jobs.
            parameters.Autofunctions = withAutofunctions ? parameters.Parameters.AutofunctionsDefinitions.Where(autofunction => autofunction.OnceSelected).ToList()
                : new List<IAutofunctionDefinition>();
        }

        /// <summary>
        /// Returns the indexes of levels flagged as used, in ascending order: four levels flagged
        /// true, false, true, true give 0, 2, 3. UsedEnergyPositions needs at least
        /// NumberOfEnergyLevels entries.
        /// </summary>
        private static int[] UsedIndexes(SemAcquisitionParameters parameters)
        {
            return Enumerable.Range(0, parameters.MeaSettings.NumberOfEnergyLevels).Where(i => parameters.MeaSettings.UsedEnergyPositions[i]).ToArray();
        }
    }
}
