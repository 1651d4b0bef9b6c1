/*
 * Holds a tile set's image-processing options and the state of each plane, keyed by an int in
 * PlaneInfos. HasProcessedPlanes and IsBeingProcessed are computed from the planes on each read,
 * so they raise no change of their own. ResetProcessing either empties PlaneInfos or sets every
 * plane back to Acquired.
 */
using System.Linq;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class ProcessingParameters : BindableBase, IProcessingParameters
    {
        public ProcessingParameters()
        {
            // New parameters register by translation, the only transformation besides None.
            RegistrationTransformType = RegistrationTransformations.Translation;
        }

        public bool ProcessAfterAcquisition { get => Get<bool>(); set => Set(value); }

        public ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo> PlaneInfos { get; } = new ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo>();

        /// <summary>
        /// Over an empty PlaneInfos both flags are false, because Any finds no plane.
        /// </summary>
        public bool HasProcessedPlanes => PlaneInfos.Values.Any(plane => plane.IsProcessed);

        public bool IsBeingProcessed => PlaneInfos.Values.Any(plane => plane.IsBeingProcessed);

        public bool KeepIntermediateFolders { get => Get<bool>(); set => Set(value); }

        public bool Denoising { get => Get<bool>(); set => Set(value); }

        public double DenoisingMedianStrength { get => Get<double>(); set => Set(value); }

        public double DenoisingGaussianBlurStDev { get => Get<double>(); set => Set(value); }

        public bool PerformImageNormalization { get => Get<bool>(); set => Set(value); }

        /// <summary>The fraction of the brightest and darkest pixels that normalization clips.</summary>
        public double ImageNormalizationClipping { get => Get<double>(); set => Set(value); }

        public bool Registration { get => Get<bool>(); set => Set(value); }

        public bool Deconvolution { get => Get<bool>(); set => Set(value); }

        public bool Blending { get => Get<bool>(); set => Set(value); }

        public bool PreferLessExposedPixels { get => Get<bool>(); set => Set(value); }

        public RegistrationTransformations RegistrationTransformType { get => Get<RegistrationTransformations>(); set => Set(value); }

        /// <summary>Takes every plane back to unprocessed; with deletePlanes the planes are forgotten.</summary>
        public void ResetProcessing(bool deletePlanes)
        {
            // Clearing and then returning skips the status loop, since no plane is left to reset.
            if (deletePlanes)
            {
                PlaneInfos.Clear();
                return;
            }
            foreach (var plane in PlaneInfos.Values)
            {
                // Each kept plane keeps its key and entry, and only its status goes back to
                // Acquired.
                plane.Status = PlaneStatus.Acquired;
            }
        }
    }
}
