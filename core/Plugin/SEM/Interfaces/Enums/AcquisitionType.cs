/*
 * Four acquisition kinds; Standard is value 0, the default.
 */
namespace Plugin.SEM.Interfaces.Enums
{
    public enum AcquisitionType
    {
        Standard,
        Frame,
        NPASS,
        ProperlyCalibrated,
    }
}
