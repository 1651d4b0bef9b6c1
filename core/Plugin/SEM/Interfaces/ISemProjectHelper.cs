using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// What the plug-in's screens need of the open project.
    /// </summary>
    public interface ISemProjectHelper
    {
        IApplicationService ApplicationService { get; }

        IJobTypeService JobTypeService { get; }

        ISemSettingsService SemSettingsService { get; }

        IMailService MailService { get; }

        /// <summary>The open project's settings; a project opened gets its own.</summary>
        SemProjectSettings SemProjectSettings { get; }

        IMapsServices Maps { get; }

        IJobDirectorService JobDirectorService { get; }

        IProjectInfo CurrentProject { get; }

        /// <summary>The tile layer's parameters, with the centre of its first tile worked out from the layer.</summary>
        ISemAcquisitionParameters GetTilesetParameters(ITileLayer tileLayer);

        /// <summary>Whether the microscope has a microtome.</summary>
        bool IsMicrotomeAvailable();

        /// <summary>The plug-in's tile layers of the serial block-face job: those that the user made.</summary>
        List<ITileLayer> GetSBFITileLayers();

        /// <summary>Of those, the ones that the job acquires.</summary>
        List<ITileLayer> GetSBFITileLayersCheckedForAcquisition();

        /// <summary>Whether the VolumeScope workflow runs; a change raises VsWorkflowActivatedChanged with the new value.</summary>
        bool VsWorkflowActive { get; }

        event EventHandler<bool> VsWorkflowActivatedChanged;

        event EventHandler CurrentProjectChanging;

        event EventHandler CurrentProjectChanged;

        /// <summary>The host's active tile-set template.</summary>
        ITileSetTemplate ActiveTemplate { get; }

        /// <summary>The template that the settings name for the vacuum mode, or null.</summary>
        ITileSetTemplate GetDefaultTemplateForMode(Enums.VacuumMode vacuumMode);

        /// <summary>A tile set made from the template, centred at the position and turned with the stage.</summary>
        ITileLayer CreateTileLayerFromTemplate(ITileSetTemplate template, DataStructures.AcquisitionPosition position, string name, ILayerGroup parent, double rotation_deg);

        /// <summary>A copy of the tile set, with a copy of its parameters, at the position.</summary>
        ITileLayer CopyAndUpdateTileLayer(ITileLayer tileLayer, Position position);

        /// <summary>The project's tile sets that have this plug-in's parameters.</summary>
        IEnumerable<ITileLayer> GetAllTileLayers();

        /// <summary>Of those, the one whose reference energy level has the highest voltage, with its parameters.</summary>
        ITileLayer FindTilesetAndParametersWithHighestReferenceEnergy(out ISemAcquisitionParameters parameters);

        /// <summary>The surface-analysis area's annotation layer with its parameters, or null.</summary>
        IAnnotationLayer GetSurfaceAnalysisArea(out ISurfaceAnalysisAreaParameters parameters);

        bool IsSurfaceAnalysisAreaDefined();

        void ShowOrHideSurfaceAnalysisAreaIfExists(bool show);

        ILayerGroup FindOrCreateCanvas(string name);

        /// <summary>A rectangle of the sides (meters) centred on X, Y on the stage turned to rotation, its own angle theta (degrees).</summary>
        IAnnotationLayer CreateAnnotationLayer(ILayerGroup canvas, string name, double x, double y, double rotation, double width, double height, double theta);

        /// <summary>Raised with the name of a project setting that changed.</summary>
        event EventHandler<EventArgs<string>> SemProjectSettingsChanged;

        IJobAcquisitionSelectionService JobAcquisitionSelectionService { get; }

        /// <summary>Whether the host's job director runs a job.</summary>
        bool IsSomeJobRunning { get; }
    }
}
