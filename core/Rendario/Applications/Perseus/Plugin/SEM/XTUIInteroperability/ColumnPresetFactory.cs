/*
 * Makes a preset with only its name, beam mode and beam type set; the numbers stay zero and the
 * optional values null.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability
{
    public static class ColumnPresetFactory
    {
        public static ColumnPreset Create(string name, string beamMode, string beamType)
        {
            return new ColumnPreset { Name = name, UseCaseName = beamMode, BeamType = beamType };
        }
    }
}
