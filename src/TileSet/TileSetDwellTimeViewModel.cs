/*
 * Exposes the dwell time stored in the current tile layer's SemAcquisitionParameters for editing
 * and checks it against the layer's SEM limits. Changes to the model or to the microscope's dwell
 * limits flow through OnModelChanged, UpdateState and UpdateBeamSpecificProperties. Each of these
 * paths ends in EvaluateDwellTime, which decides whether the editable value, a read-only value or
 * a warning is shown. VerifyDwell is shared by the DwellTime getter, the setter and
 * EvaluateDwellTime. It accepts values within a small tolerance of the limits and snaps them onto
 * the nearest bound. DwellTimeViewOK keeps the last verification result so that AllParamsOk can
 * report it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.SAL.Microscope;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Types;
using Maps.Licensing.Interfaces;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Datastructures.EventArgs;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet
{
    public class TileSetDwellTimeViewModel : TilesetBase
    {
        #region Private Members

        private readonly IDialogService dialogService;
        private readonly ISemMicroscopeManager semMicroscopeManager;

        #endregion

        #region Constructor

        public TileSetDwellTimeViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ILayerLockService layerLockService, ISemMicroscopeManager semMicroscopeManager, IServiceLocator serviceFactory, ITileLayerManager tileLayerManager, IDispatcherService dispatcherService)
            : base(selectionService, layersManagerService, tileLayerDataCache, layerLockService, serviceFactory, tileLayerManager, semMicroscopeManager, dispatcherService)
        {
            // The dialog service is used only by DwellTimeWarningClicked to show messages and ask
            // the user questions.
            dialogService = serviceFactory.GetService<IDialogService>();

            this.semMicroscopeManager = semMicroscopeManager;
            // A null manager is tolerated here; UpdateBeamSpecificProperties then falls back to a
            // fixed list of dwell times.
            if (semMicroscopeManager != null)
            {
                semMicroscopeManager.DwellTimeLimitsChanged += SemMicroscopeManager_DwellTimeLimitsChanged;
            }
            // The command can run only while CanEditDwellTime is true; UpdateState raises
            // RaiseCanExecuteChanged so the predicate is read again after each recalculation.
            DwellTimeWarningCommand = new MapsCommand(obj => DwellTimeWarningClicked(), obj => CanEditDwellTime, "DwellTimeWarningCommand");

            // clear view errors - start out clean
            DwellTimeViewOK = true;
        }

        /// <summary>
        /// New limits can move the stored dwell into or out of the allowed window, so the display
        /// flags are recalculated without touching the stored value.
        /// </summary>
        private void SemMicroscopeManager_DwellTimeLimitsChanged(object sender, global::Plugin.SEM.Interfaces.EventArgs.LimitsChangeEventArgs<Rendario.Common.Quantities.Time> e)
        {
            EvaluateDwellTime();
        }

        #endregion

        #region Overrides of TilesetBase

        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);
            // A Permissions change only recomputes editability. Layer, limit, dwell or beam
            // changes also rebuild the dwell list first, because the list depends on the beam
            // type.
            switch (propertyName)
            {
                case "Permissions":
                    UpdateState();
                    break;
                case "TileLayer":
                case "TileLayerLimits":
                case "DwellTime":
                case "BeamType":
                    OnCurrentLayerSet();
                    UpdateState();
                    break;
            }
        }

        protected void OnCurrentLayerSet()
        {
            if (SemAcquisitionParameters != null)
            {
                UpdateBeamSpecificProperties();
                // Raising DwellTime makes the view read the getter again, which re-runs
                // VerifyDwell and refreshes DwellTimeViewOK.
                OnPropertyChanged("DwellTime");
            }
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            // Once the layer has acquired tiles, editing is allowed only for Xt jobs. Because of
            // short-circuit evaluation, CurrentJobType is read only in that case.
            CanEditDwellTime = TileLayer != null && MicroscopeIsConnected &&
                               TileLayer.Permissions.HasFlag(LayerPermission.PermissionToEdit) &&
                               !layerLockService[TileLayer.Guid].IsLocked &&
                               (!TileLayer.HasAcquiredTiles || SemAcquisitionParameters.CurrentJobType == JobType.Xt) &&
                               LicenseService.GetLicense(LicenseOptionName.AutomatedAcquisitions).IsActivated;

            DwellTimeWarningCommand.RaiseCanExecuteChanged();

            if (SemAcquisitionParameters != null)
            {
                EvaluateDwellTime();
            }
        }

        protected virtual void UpdateBeamSpecificProperties()
        {
            if (SemAcquisitionParameters != null)
            {
                var beamType = SemAcquisitionParameters.BeamType;

                // The microscope's own list is used only when it is connected and offers the
                // parameters' beam type; each entry is converted with ToRendarioType.
                if (semMicroscopeManager != null && semMicroscopeManager.IsConnected && semMicroscopeManager.AvailableBeams.Contains(beamType))
                {
                    var dwellTimeList = new List<Dwell>();
                    foreach (var speed in semMicroscopeManager.Acquisition.GetDwellTimeList(beamType))
                    {
                        dwellTimeList.Add(speed.ToRendarioType());
                    }
                    DwellTimeList = new ReadOnlyCollection<Dwell>(dwellTimeList);
                }
                else
                {
                    // This fallback covers a missing manager, a disconnected microscope or an
                    // unavailable beam, and offers nine steps from 300 ns to 1 ms.
                    var dwellTimeList = new List<Dwell>()
                    {
                        new Dwell(300, Rendario.Types.TimeUnit.NanoSeconds),
                        new Dwell(1, Rendario.Types.TimeUnit.MicroSeconds),
                        new Dwell(3, Rendario.Types.TimeUnit.MicroSeconds),
                        new Dwell(10, Rendario.Types.TimeUnit.MicroSeconds),
                        new Dwell(30, Rendario.Types.TimeUnit.MicroSeconds),
                        new Dwell(100, Rendario.Types.TimeUnit.MicroSeconds),
                        new Dwell(300, Rendario.Types.TimeUnit.MicroSeconds),
                        new Dwell(500, Rendario.Types.TimeUnit.MicroSeconds),
                        new Dwell(1, Rendario.Types.TimeUnit.MilliSeconds)
                    };
                    DwellTimeList = new ReadOnlyCollection<Dwell>(dwellTimeList);
                }
                EvaluateDwellTime();
            }
        }

        #endregion

        #region Interactivity

        public IMapsCommand DwellTimeWarningCommand { get; }

        protected SemTileLayerLimits SemTileLayerLimits
        {
            // The cast yields null when the limits are absent or are of another type, which makes
            // CanVerifyDwell false.
            get { return TileLayerLimits as SemTileLayerLimits; }
        }

        public bool CanEditDwellTime
        {
            get { return Get("CanEditDwellTime"); }
            set{Set(value, "CanEditDwellTime");}
        }

        /// <summary>
        /// Starts true in the constructor and is overwritten on every read or write of DwellTime.
        /// </summary>
        private bool DwellTimeViewOK
        {
            get { return Get("DwellTimeViewOK"); }
            set { Set(value, "DwellTimeViewOK"); }
        }

        public Dwell DwellTime
        {
            get
            {
                if (SemAcquisitionParameters != null)
                {
                    var dwellTime = SemAcquisitionParameters.DwellTime;
                    // The getter has a side effect: it may return a copy snapped to min or max
                    // while the stored parameter keeps its slightly out-of-range value.
                    DwellTimeViewOK = VerifyDwell(ref dwellTime);
                    return dwellTime;
                }
                return null;
            }
            set
            {
                if (SemAcquisitionParameters != null && value != null)
                {
                    CheckTileLayerLimitsExistence();

                    // The value is passed by ref, so a value within tolerance is stored already
                    // snapped. A value outside the tolerance throws and leaves the parameters
                    // unchanged.
                    DwellTimeViewOK = VerifyDwell(ref value);
                    if (!DwellTimeViewOK)
                    {
                        throw new ValidationException(string.Format("Must be between {0} and {1}",
                            new Dwell(SemTileLayerLimits.DwellTimeMinSeconds, Rendario.Types.TimeUnit.Seconds).ToString("0.####"),
                            new Dwell(SemTileLayerLimits.DwellTimeMaxSeconds, Rendario.Types.TimeUnit.Seconds).ToString("0.####")));
                    }

                    SemAcquisitionParameters.DwellTime = value;
                    OnPropertyChanged("DwellTime");
                }
            }
        }

        /// <summary>
        /// Returns true if TileLayerLimits is not null.
        /// Dwell time can be validated only if tile layer limits are known.
        /// </summary>
        private bool CanVerifyDwell
        {
            get { return SemTileLayerLimits != null; }
        }

        /// <summary>
        /// Returns false when no limits are known and true for a null value. For example, with
        /// limits of 100 ns to 1 ms, 99.5 ns passes and becomes 100 ns, 1.05 ms passes and becomes
        /// 1 ms, while 50 ns and 1.2 ms fail.
        /// </summary>
        private bool VerifyDwell(ref Dwell value)
        {
            if (!CanVerifyDwell)
                return false;

            bool result = true;
            if (value != null)
            {
                var minDwellAdj = new Dwell(SemTileLayerLimits.DwellTimeMinSeconds, Rendario.Types.TimeUnit.Seconds);
                var maxDwellAdj = new Dwell(SemTileLayerLimits.DwellTimeMaxSeconds, Rendario.Types.TimeUnit.Seconds);

                // adjust min with a slight error to mitigate rounding issues
                Dwell minDwellCompare = minDwellAdj - new Dwell(1, Rendario.Types.TimeUnit.NanoSeconds);

                // adjust max with a slight error to mitigate rounding issues
                Dwell maxDwellCompare = maxDwellAdj + new Dwell(.1, Rendario.Types.TimeUnit.MilliSeconds);

                // The tolerance window is tested first, so snapping to a bound happens only for
                // values already accepted by it.
                if (value < minDwellCompare || value > maxDwellCompare)
                    result = false;
                else if (value > maxDwellAdj)
                {
                    value = maxDwellAdj;
                }
                else if (value < minDwellAdj)
                {
                    value = minDwellAdj;
                }
            }
            return result;
        }

        public bool DwellTimeWarningVisible
        {
            get { return Get("DwellTimeWarningVisible"); }
            set { Set(value, "DwellTimeWarningVisible"); }
        }

        public Dwell ReadOnlyDwellTime
        {
            get { return Get("ReadOnlyDwellTime"); }
            set { Set(value, "ReadOnlyDwellTime"); }
        }


        public bool DwellTimeIsVisible
        {
            get { return Get("DwellTimeIsVisible"); }
            set { Set(value, "DwellTimeIsVisible"); }
        }

        public bool ReadOnlyDwellTimeIsVisible
        {
            get { return Get("ReadOnlyDwellTimeIsVisible"); }
            set { Set(value, "ReadOnlyDwellTimeIsVisible"); }
        }

        public ReadOnlyCollection<Dwell> DwellTimeList
        {
            get { return Get("DwellTimeList"); }
            protected set { Set(value, "DwellTimeList"); }
        }

        /// <summary>
        /// Without SemTileLayerLimits it only explains that validation is impossible. Otherwise it
        /// asks whether to resolve the dwell time and clamps it to the nearer limit through the
        /// DwellTime setter.
        /// </summary>
        private void DwellTimeWarningClicked()
        {
            // Can't do anything w/o tile layer limits
            if (SemTileLayerLimits == null)
            {
                dialogService.ShowMessage("Dwell Time", "Current dwell cannot be validated on microscope now. Please try again when connection to microscope is restored.",
                        ButtonPreset.OK, DialogIcon.Warning);
                return;
            }


            // Reading DwellTime here also refreshes DwellTimeViewOK and shows the possibly snapped
            // value.
            var message = string.Format("The current dwell, {0}, is not available on this microscope.  Would you like to resolve?", DwellTime);
            var dialogResult = dialogService.ShowMessage("Unsupported Dwell Time", message, ButtonPreset.CancelYes, DialogIcon.Question);

            // RightButton is the second button of the CancelYes preset.
            if (dialogResult == Result.RightButton)
            {
                var minDwell = new Dwell(SemTileLayerLimits.DwellTimeMinSeconds, Rendario.Types.TimeUnit.Seconds);
                var maxDwell = new Dwell(SemTileLayerLimits.DwellTimeMaxSeconds, Rendario.Types.TimeUnit.Seconds);

                // The current min/max time settings are out of limits
                if (DwellTime == null || DwellTime < minDwell)
                {
                    DwellTime = minDwell;
                }
                else if (DwellTime > maxDwell)
                {
                    DwellTime = maxDwell;
                }

                // Recomputes editability and the visibility flags so the warning disappears once
                // the value is valid.
                UpdateState();
            }
        }

        /// <summary>
        /// With limits known, it shows either the editable dwell or the read-only one. The warning
        /// appears only when verification fails and the layer has no acquired tiles. Without
        /// limits, the editable field is shown and the warning is hidden.
        /// </summary>
        private void EvaluateDwellTime()
        {
            var dwellTime = SemAcquisitionParameters?.DwellTime;
            if (CanVerifyDwell)
            {
                // A null dwell counts as unverified here, even though VerifyDwell alone would
                // accept null.
                var verified = dwellTime != null && VerifyDwell(ref dwellTime);
                DwellTimeWarningVisible = !verified && !TileLayer.HasAcquiredTiles;
                // When verification succeeds, this is the snapped copy; the stored parameter stays
                // unchanged.
                ReadOnlyDwellTime = dwellTime;
                DwellTimeIsVisible = verified;
                ReadOnlyDwellTimeIsVisible = !verified;
            }
            else
            {
                DwellTimeWarningVisible = false;
                ReadOnlyDwellTime = dwellTime;
                DwellTimeIsVisible = true;
                ReadOnlyDwellTimeIsVisible = false;
            }
        }

        /// <summary>
        /// Reports whether the dwell time shown in the view is valid.
        /// </summary>
        /// <param name="platformVmParamsInErr">returns list of parameters that have a view error</param>
        /// <returns>true if all params are likely valid</returns>
        public bool AllParamsOk(out string platformVmParamsInErr)
        {
            // The out string is empty when valid and carries a single message otherwise. The
            // result reflects the last DwellTime read or write, not a fresh check.
            platformVmParamsInErr = string.Empty;

            if (!DwellTimeViewOK)
                platformVmParamsInErr = "Dwell time is not valid";

            return DwellTimeViewOK;
        }
        #endregion
    }
}
