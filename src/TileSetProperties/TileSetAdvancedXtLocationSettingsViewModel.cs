/*
 * Exposes the Z, rotation and tilt of a tile layer's origin as editable view properties. Each
 * entry is validated against the layer limits, and the whole origin position is rebuilt whenever
 * one axis changes. UseStageZ and UseStageT decide whether Z and tilt are present: switching one
 * on fills the value from the connected microscope's stage or from a default, and switching it off
 * clears it. When the tile layer or permissions change, ReadFromModel syncs these flags from the
 * stored origin and refreshes editability and bindings.
 */
using System;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Plugin.SEM.Model.Project;
using Rendario.Types;
using Maps.Common.Extensions;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties {
	public class TileSetAdvancedXtLocationSettingsViewModel : SemTilesetBase {
		#region fields
		/// <summary>
		/// Kept to read the live stage position when a UseStage flag is switched on.
		/// </summary>
		private readonly ISemMicroscopeManager semMicroscopeManager;

		/// <summary>
		/// True only while UseStageZ writes the microscope's Z, which lets OriginZ skip its range
		/// check so the real stage value is accepted even outside the limits.
		/// </summary>
		private bool isZFromMicroscope = false;
		#endregion fields

		#region constructors
		public TileSetAdvancedXtLocationSettingsViewModel(
			ISelectionService selectionService,
			ILayersManagerService layersManagerService,
			ISemMicroscopeManager semMicroscopeManager,
			ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
			ISemTileLayerManager semTileLayerManager,
			IServiceLocator serviceFactory,
			ILayerLockService layerLockService,
			IDispatcherService dispatcherService)
			: base(
				selectionService,
				layersManagerService,
				tileLayerDataCache,
				layerLockService,
				serviceFactory,
				semTileLayerManager,
				semMicroscopeManager,
				dispatcherService) {
			this.semMicroscopeManager = semMicroscopeManager;
			// Raises an initial Visibility notification so bound views evaluate it once at
			// construction.
			OnPropertyChanged(nameof(Visibility));
		}
		#endregion constructors

		#region private methods
		/// <summary>
		/// Runs when the tile layer or the permissions change. A present Z or tilt turns the
		/// matching stage option on, so the checkboxes follow the model; the stored values stay.
		/// </summary>
		private void ReadFromModel() {
			if (TileLayer != null) {
				// If the layer has Z or T value, enables the button.
				Set(TileLayer.Origin.Z.HasValue, nameof(UseStageZ));
				Set(TileLayer.Origin.AT.HasValue, nameof(UseStageT));

				// Read the translate state from model to GUI.
				UpdateState();
			}

			// Runs even without a tile layer, so Visibility is still re-raised.
			OnCurrentLayerSet();
		}

		protected override void UpdateState() {
			base.UpdateState();
			// Editing needs both the flag and edit permission, e.g. UseStageZ true with
			// CanEditAcquisitionParameters false leaves StageZEnabled false.
			StageZEnabled = UseStageZ && CanEditAcquisitionParameters;
			StageTEnabled = UseStageT && CanEditAcquisitionParameters;
		}

		private void OnCurrentLayerSet() {
			// Origin values are re-announced only once acquisition parameters exist.
			if (SemAcquisitionParameters != null) {
				OnPropertyChanged(nameof(OriginZ));
				OnPropertyChanged(nameof(OriginR));
				OnPropertyChanged(nameof(OriginTilt));
			}

			OnPropertyChanged(nameof(Visibility));
		}

		protected override void OnModelChanged(string propertyName) {
			base.OnModelChanged(propertyName);
			switch (propertyName) {
				// A new layer or changed permissions re-syncs the flags, editability and bindings.
				case nameof(TileLayer):
				case nameof(Permissions):
					ReadFromModel();
					break;
				// New limits re-raise the three origin values so bound views query them again.
				case nameof(TileLayerLimits):
					OnPropertyChanged(nameof(OriginZ));
					OnPropertyChanged(nameof(OriginR));
					OnPropertyChanged(nameof(OriginTilt));
					break;
				case "CurrentJobType":
					OnPropertyChanged(nameof(Visibility));
					break;
			}
		}

		#endregion private methods

		#region view-model public properties
		/// <summary>
		/// Stage rotation for view.
		/// </summary>
		public Angle OriginR {
			get {
				// Null when there is no layer or the origin has no rotation, so the view can show
				// an empty field.
				if (TileLayer != null && TileLayer.Origin.R.HasValue) {
					return TileLayer.Origin.R.GetValueOrDefault().ToRendarioType();
				} else {
					return null;
				}
			}
			set {
				// Without a layer the assignment is ignored and no notification is raised.
				if (TileLayer != null) {
					CheckTileLayerLimitsExistence();

					// Unlike Z and tilt, a null rotation is rejected, as is any value outside the
					// inclusive limit range; the message shows up to four decimals.
					if (value == null || value > TileLayerLimits.OriginRMax.ToRendarioType() || value < TileLayerLimits.OriginRMin.ToRendarioType()) {
						throw new ValidationException($"Must be between {TileLayerLimits.OriginRMin.ToRendarioType().ToString("0.####")} and {TileLayerLimits.OriginRMax.ToRendarioType().ToString("0.####")}");
					}

					// Origin is replaced whole: it is converted to the base position, copied with
					// only R changed, then converted back.
					var tilePosition = TileLayer.Origin.ToBaseType();

					TileLayer.Origin = new Rendario.Applications.Perseus.Base.Types.Position(
						tilePosition.X,
						tilePosition.Y,
						tilePosition.Z,
						value.ToBaseType(),
						tilePosition.AT,
						tilePosition.BT
					).ToPluginType();

					OnPropertyChanged(nameof(OriginR));
				}
			}
		}

		/// <summary>
		/// Stage tilt for view.
		/// </summary>
		public Angle OriginTilt {
			get {
				if (TileLayer != null && TileLayer.Origin.AT.HasValue) {
					return TileLayer.Origin.AT.GetValueOrDefault().ToRendarioType();
				} else {
					return null;
				}
			}
			set {
				if (TileLayer != null) {
					var tilePosition = TileLayer.Origin.ToBaseType();

					// A null tilt clears the value and returns early. This skips the limit check.
					if (value == null) {
						TileLayer.Origin = new Rendario.Applications.Perseus.Base.Types.Position(
							tilePosition.X,
							tilePosition.Y,
							tilePosition.Z,
							tilePosition.R,
							null,
							tilePosition.BT
						).ToPluginType();
						OnPropertyChanged(nameof(OriginTilt));

						return;
					}

					// Limits are checked only for a non-null tilt; values equal to a bound pass,
					// and the message shows up to two decimals.
					CheckTileLayerLimitsExistence();

					if (value > TileLayerLimits.OriginTiltMax.ToRendarioType() || value < TileLayerLimits.OriginTiltMin.ToRendarioType()) {
						throw new ValidationException($"Must be between {TileLayerLimits.OriginTiltMin.ToRendarioType().ToString("0.##")} and {TileLayerLimits.OriginTiltMax.ToRendarioType().ToString("0.##")}");
					}

					TileLayer.Origin = new Rendario.Applications.Perseus.Base.Types.Position(
						tilePosition.X,
						tilePosition.Y,
						tilePosition.Z,
						tilePosition.R,
						value.ToBaseType(),
						tilePosition.BT
					).ToPluginType();
					OnPropertyChanged(nameof(OriginTilt));
				}
			}
		}

		/// <summary>
		/// Stage Z for view.
		/// </summary>
		public Length OriginZ {
			get {
				if (TileLayer != null && TileLayer.Origin.Z.HasValue) {
					return TileLayer.Origin.Z.GetValueOrDefault().ToRendarioType();
				} else {
					return null;
				}
			}
			set {
				if (TileLayer != null) {
					// A null Z clears the axis without any limit check.
					if (value == null) {
						var tilePosition = TileLayer.Origin.ToBaseType();

						TileLayer.Origin = new Rendario.Applications.Perseus.Base.Types.Position(
							tilePosition.X,
							tilePosition.Y,
							null,
							tilePosition.R,
							tilePosition.AT,
							tilePosition.BT
						).ToPluginType();
					} else {
						CheckTileLayerLimitsExistence();
						// Values typed by the user or the 10 mm default are still range-checked
						// here.
						if (!isZFromMicroscope &&
							(value > TileLayerLimits.OriginZMax.ToRendarioType() ||
							value < TileLayerLimits.OriginZMin.ToRendarioType())) {
							throw new ValidationException($"Must be between {TileLayerLimits.OriginZMin.ToRendarioType().ToString("0.####")} and {TileLayerLimits.OriginZMax.ToRendarioType().ToString("0.####")}");
						}

						var tilePosition = TileLayer.Origin.ToBaseType();

						TileLayer.Origin = new Rendario.Applications.Perseus.Base.Types.Position(
							tilePosition.X,
							tilePosition.Y,
							value.ToBaseType(),
							tilePosition.R,
							tilePosition.AT,
							tilePosition.BT
						).ToPluginType();
					}

					OnPropertyChanged(nameof(OriginZ));
				}
			}
		}

		/// <summary>
		/// True if viewmodel should use actual Stage Z coordinate for Z origin, false otherwise.
		/// </summary>
		public bool UseStageZ {
			get => Get();
			set {
				// The rest runs only when the flag actually changes, so reassigning the same value
				// neither rereads the stage nor overwrites OriginZ.
				if (Set(value)) {
					StageZEnabled = value;
					if (value) {
						if (MicroscopeIsConnected) {
							try {
								isZFromMicroscope = true;
								OriginZ = this.semMicroscopeManager.CurrentStagePosition.Z.GetValueOrDefault().ToRendarioType();
							} catch (System.Exception ex) {
								// A failure is logged and swallowed; the flag stays on and OriginZ
								// keeps its previous value.
								Log.Error(this, "Exception thrown while trying to read stage Z from microscope.", ex);
							} finally {
								// Reset in finally so later assignments are range-checked even
								// after a failed read.
								isZFromMicroscope = false;
							}
						} else {
							// Without a microscope Z starts at 10 mm, which the setter still
							// validates against the limits.
							OriginZ = new Length(10, LinearUnit.Millimeters);
						}
					}
					else {
						// Turning the flag off clears Z from the origin.
						OriginZ = null;
					}
				}
			}
		}

		/// <summary>
		/// True if viewmodel should use actual Stage tilt coordinate for Tilt origin, false otherwise.
		/// </summary>
		public bool UseStageT {
			get => Get();
			set {
				if (Set(value)) {
					StageTEnabled = value;
					if (value) {
						if (MicroscopeIsConnected) {
							try {
								OriginTilt = this.semMicroscopeManager.CurrentStagePosition.AT.GetValueOrDefault().ToRendarioType();
							} catch (Exception ex) {
								Log.Error(this, "Exception thrown while trying to read stage tilt from microscope.", ex);
								// Unlike Z, a failed tilt read falls back to 0 degrees.
								OriginTilt = new Angle(0, AngleUnit.Degrees);
							}
						} else {
							OriginTilt = new Angle(0, AngleUnit.Degrees);
						}
					}
					else {
						OriginTilt = null;
					}
				}
			}
		}

		/// <summary>
		/// True if backing field is editable, false otherwise.
		/// </summary>
		public bool StageZEnabled {
			get => Get();
			set => Set(value);
		}

		/// <summary>
		/// True if backing field is editable, false otherwise.
		/// </summary>
		public bool StageTEnabled {
			get => Get();
			set => Set(value);
		}

		/// <summary>
		/// It will return True when this property should be visible.
		/// </summary>
		public bool Visibility =>
			SemAcquisitionParameters != null && ((ISemAcquisitionParametersNoExtDep)SemAcquisitionParameters).CurrentJobType == global::Plugin.SEM.Interfaces.Enums.JobType.Standard;

		#endregion view-model public properties
	}
}
