// Stand-in for the microscope's user interface link: it names detector types and modes as the plug-in does.
using System;
using Plugin.SEM.Interfaces;
using Rendario.Applications.SAL;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class DetectorNameTranslator : IDetectorNameTranslator
    {
        public DetectorMode ConvertDetectorMode_XTToSAL(string mode)
        {
            return (DetectorMode)Enum.Parse(typeof(DetectorMode), mode);
        }

        public DetectorType ConvertDetectorType_XTToSAL(string type)
        {
            return (DetectorType)Enum.Parse(typeof(DetectorType), type);
        }

        public string ConvertDetectorMode_SALToXT(DetectorMode mode)
        {
            return mode.ToString();
        }

        public string ConvertDetectorType_SALToXT(DetectorType type)
        {
            return type.ToString();
        }
    }
}
