// Stand-in for the microscope's user interface (XT UI) link: it keeps the slicing status that the plug-in shows
// there.
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class XtuiParametersSynchronizer : IXtuiParametersSynchronizer
    {
        private readonly ISemProjectHelper projectHelper;

        public XtuiParametersSynchronizer(ISemProjectHelper projectHelper)
        {
            this.projectHelper = projectHelper;
        }

        /// <summary>The slices and their depth, in meters, as the XT UI shows them.</summary>
        public (int Slices, double Depth) SampleSlicingStatus { get; private set; }

        public void Update_SampleSlicingStatus()
        {
            var settings = projectHelper.SemProjectSettings.VsJobSettings;
            SampleSlicingStatus = (settings.UserNumberOfSlicesPerformed, settings.UserDepthOfCuts);
        }
    }
}
