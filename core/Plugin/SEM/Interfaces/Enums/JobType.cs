/*
 * Job kinds numbered from 0 in order, so SEM is the default, and inserting a member shifts the
 * later values.
 */
namespace Plugin.SEM.Interfaces.Enums
{
    public enum JobType
    {
        SEM,
        SBFI,
        Xt,
        Acquire,
        Interpolation,
        Standard,
        Image,
        Acquisition,
        MapsTileSet,
        MapsSnapshot,
        Refinement,
        VsAcquisition,
        Survey,
        SerialSectioning,
        Montage,
        FullSetup,
        ReducedArea,
    }
}
