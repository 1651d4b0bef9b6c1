/*
 * Flags when the slice depths planned for the selected acquisition are unevenly spaced or do not
 * add up to the project's slice thickness, for a warning in the view. The depths come from the
 * selection handled by the base class. The thickness comes from the current project's job
 * settings, which are swapped and re-subscribed on each project change. IsIrregular is computed on
 * each read, and its change notification is raised when the thickness setting, the selected
 * parameters or their energy-level properties change.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Types;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class IrregularSlicesWarningViewModel : SelectionBase
    {
        private const double m2nm = 1e9;

        private readonly ISemProjectHelper semProjectHelper;
        /// <summary>
        /// Null until the first project change arrives, so SliceThickness falls back to its default
        /// until then.
        /// </summary>
        private IVsJobSettings vsJobSettings;

        public IrregularSlicesWarningViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService,
                                 ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, ISemProjectHelper semProjectHelper,
                                 ISemMicroscopeManager microscopeManager, IDispatcherService dispatcherService)
                : base(selectionService, layersManagerService, tileLayerDataCache, microscopeManager, dispatcherService)
        {
            this.semProjectHelper = semProjectHelper;
            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
            this.semProjectHelper.ApplicationService.CurrentProjectChanged += applicationService_CurrentProjectChanged;
        }

        public bool IsIrregular
        {
            get
            {
                // Missing or unselected parameters count as regular and return false, as does a
                // list of zero or one level.
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.IsSelectedForAcquisition)
                {
                    var mea = SemAcquisitionParameters.MeaSettings.UsedEnergyLevels.ToList();
                    if (mea.Count > 1)
                    {
                        // The gap between the first two levels is the reference step, and every
                        // later gap is compared with it in list order.
                        var firstDistance = mea[1].Depth - mea[0].Depth;

                        var distancesAreRegular = mea.Zip(mea.Skip(1), (current, next) =>
                                Utils.DoublesAreCloseEnough2(firstDistance.RawValue, (next.Depth - current.Depth).RawValue))
                            .All(x => x);

                        // Example for the thickness check: depths 0, 1e-8, 2e-8, 3e-8, 4e-8 span
                        // 4e-8, and adding one step of 1e-8 gives 5e-8, which matches the default
                        // SliceThickness.
                        var thicknessIsRegular = Utils.DoublesAreCloseEnough2(
                            (mea.Last().Depth - mea.First().Depth + firstDistance).RawValue,
                            SliceThickness);

                        return !distancesAreRegular || !thicknessIsRegular;
                    }
                }

                return false;
            }
        }

        public double SliceThickness => vsJobSettings?.SliceThickness ?? 5e-8;

        private void ReloadProject()
        {
            vsJobSettings = semProjectHelper.SemProjectSettings.VsJobSettings;
            vsJobSettings.PropertyChanged += vsJobSettings_PropertyChanged;
            OnProjectLoaded();
        }

        private void OnProjectLoaded()
        {
            OnPropertyChanged(nameof(IsIrregular));
        }

        void applicationService_CurrentProjectChanged(object sender, EventArgs e)
        {
            if (vsJobSettings != null)
            {
                // The handler is detached from the previous settings before ReloadProject
                // subscribes to the new ones. This keeps one handler per settings object, and
                // edits in a project that is no longer current do not raise this view's
                // notification.
                vsJobSettings.PropertyChanged -= vsJobSettings_PropertyChanged;
            }
            ReloadProject();
        }

        private void vsJobSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IVsJobSettings.SliceThickness))
            {
                OnProjectLoaded();
            }
        }

        protected override void OnModelChanged([CallerMemberName] string propertyName = null)
        {
            base.OnModelChanged(propertyName);

            // nameof yields only the member name, so these are plain string comparisons against
            // names such as "EnergyLevels".
            if ((propertyName == nameof(SemAcquisitionParameters))
                || (propertyName == nameof(SemAcquisitionParameters.UsedEnergyPositions))
                || (propertyName == nameof(SemAcquisitionParameters.MeaSettings))
                || (propertyName == nameof(SemMeaSettings.EnergyLevels)))
            {
                OnPropertyChanged(nameof(IsIrregular));
            }
        }

    }
}
