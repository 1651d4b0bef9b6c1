using Rendario.Applications.SAL;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Turns detector types and modes between their names in the microscope's user interface and the plug-in's.
    /// </summary>
    public interface IDetectorNameTranslator
    {
        DetectorMode ConvertDetectorMode_XTToSAL(string mode);

        DetectorType ConvertDetectorType_XTToSAL(string type);

        string ConvertDetectorMode_SALToXT(DetectorMode mode);

        string ConvertDetectorType_SALToXT(DetectorType type);
    }
}
