using Plugin.SEM.Interfaces.Enums;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Aligns all the energy levels of a tile set.
    /// </summary>
    public class AlignEnergiesJobParameters : TilesetJobParameters
    {
        public AlignEnergiesJobParameters(AligningType aligningType, Tileset tileset)
            : base(tileset.TileLayer.Guid)
        {
            AligningType = aligningType;
            Tileset = tileset;
        }

        public AligningType AligningType { get; }
    }
}
