using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Model.Project;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Sets the microscope up as a tile set and its energy levels say, and reads its state back as a tile set's.
    /// </summary>
    public interface IAcquisitionManager
    {
        /// <summary>The level's voltage and current, and the optics when given.</summary>
        void SetBasicEnergySettings(BeamType beamType, ISemMeaEnergyLevel energyLevel, AbsoluteOpticalSettings opticalSettings = null);

        /// <summary>The tile set's beam: its mode and current.</summary>
        void SetSemBeamSettings(SemAcquisitionParameters parameters);

        /// <summary>The tile set's scan for the level: resolution, dwell, field width (the tile layer's, else the parameters') and frames.</summary>
        void SetSemImageAcquisitionSettings(ISemAcquisitionParameters parameters, ITileLayer tileLayer, ISemMeaEnergyLevel energyLevel);

        void SetSemEnergyLevelOpticalSettings(AbsoluteOpticalSettings opticalSettings, BeamType beamType, int quadIndex);

        /// <summary>The microscope's scan as a tile set's parameters.</summary>
        ISemAcquisitionParameters GetSemImageAcquisitionSettings(BeamType beamType, ITileLayer tileLayer);

        /// <summary>The microscope's voltage, current and optics as an energy level.</summary>
        ISemMeaEnergyLevel GetSemEnergyLevelSettings(BeamType beamType, int quadIndex, AcquisitionPosition position);
    }
}
