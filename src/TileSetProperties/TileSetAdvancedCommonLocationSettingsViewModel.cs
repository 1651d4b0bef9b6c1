/*
 * Exposes a tile layer's origin, overlap and scan rotation for editing, and lets the user lock or
 * unlock its position. Getters read straight from TileLayer and return null when no layer is set.
 * Setters check values against TileLayerLimits, throw ValidationException when out of range, write
 * to the layer and raise change notifications. The pixel overlap setters turn a pixel count into a
 * percentage and pass it to the matching percentage setter, so both share one range check.
 * OnModelChanged maps model property names to the notifications that must be raised again, and the
 * lock toggle adds or removes the move and rotation permissions.
 */
#region

using System;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Types;
using Maps.Common.Extensions;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;

#endregion

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
	/// <inheritdoc />
	public class TileSetAdvancedCommonLocationSettingsViewModel : SemTilesetBase
	{
		/// <summary>
		/// Used to check whether any job is running before the lock can change, and to reach the
		/// stored position-reset warning setting.
		/// </summary>
		private readonly ISemProjectHelper projectHelper;
		/// <summary>
		/// Dialog factory taken from the service locator; it is used only for the position-reset
		/// warning.
		/// </summary>
		private readonly IDialogFactoryService messageService;

		public TileSetAdvancedCommonLocationSettingsViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService, Maps.Plugins.Services.Layers.DataCache.ILayerDataCache<global::Plugin.SEM.Model.Project.SemAcquisitionParameters> tileLayerDataCache, ISemTileLayerManager semTileLayerManager, IServiceLocator serviceFactory, ILayerLockService layerLockService, ISemMicroscopeManager microscopeManager, IDispatcherService dispatcherService, ISemProjectHelper projectHelper)
			: base(selectionService, layersManagerService, tileLayerDataCache, layerLockService, serviceFactory, semTileLayerManager, microscopeManager, dispatcherService)
		{
			// Visibility depends only on TileLayer, so it can be raised before the fields below
			// are assigned.
			OnPropertyChanged(nameof(Visibility));
			this.projectHelper = projectHelper;
			messageService = serviceFactory.GetService<IDialogFactoryService>();
		}

		private void OnCurrentLayerSet()
		{
			// The value notifications are skipped when there are no acquisition parameters, so
			// bindings keep their previous values until a layer with parameters is set; visibility
			// and the edit flags are raised either way.
			if (SemAcquisitionParameters != null)
			{
				OnPropertyChanged(nameof(OriginX));
				OnPropertyChanged(nameof(OriginY));
				OnPropertyChanged(nameof(OverlapHorizontal));
				OnPropertyChanged(nameof(OverlapHorizontalPixels));
				OnPropertyChanged(nameof(OverlapVertical));
				OnPropertyChanged(nameof(OverlapVerticalPixels));
				OnPropertyChanged(nameof(ScanRotation));
			}
			OnPropertyChanged(nameof(Visibility));
			OnPropertyChanged(nameof(CanEditPosition));
			OnPropertyChanged(nameof(CanEditScanRotation));
			OnPropertyChanged(nameof(PositionResetAvailable));
		}

		/// <inheritdoc />
		protected override void OnModelChanged(string propertyName)
		{
			base.OnModelChanged(propertyName);
			// Each case names the model property that changed; a new TileLayer triggers a full
			// refresh, while the size, resolution, grid, pixel format and origin cases re-raise
			// only the displayed origin.
			switch (propertyName)
			{
				case nameof(TileLayer):
					OnCurrentLayerSet();
					break;
				case nameof(CurrentJobType):
					OnPropertyChanged(nameof(Visibility));
					break;
				case nameof(TilePixelWidth):
				case nameof(ScanResolution):
				case nameof(TilePixelHeight):
				case nameof(TileHfw):
				case nameof(SemMetadataConstants.Columns):
				case nameof(SemMetadataConstants.Rows):
				case nameof(ILayer.PixelFormat):
				case nameof(ILayer.Origin):
					OnPropertyChanged(nameof(OriginX));
					OnPropertyChanged(nameof(OriginY));
					break;
				// New limits can change which origin and overlap values are in range, so those are
				// raised again; scan rotation has no limits here.
				case nameof(TileLayerLimits):
					OnPropertyChanged(nameof(OriginX));
					OnPropertyChanged(nameof(OriginY));
					OnPropertyChanged(nameof(OverlapVertical));
					OnPropertyChanged(nameof(OverlapHorizontal));
					OnPropertyChanged(nameof(OverlapVerticalPixels));
					OnPropertyChanged(nameof(OverlapHorizontalPixels));
					break;
				// Permission changes go through UpdateState so that the edit flags and the lock
				// state are read again.
				case nameof(ILayer.Permissions):
					UpdateState();
					break;
				case nameof(ScanRotation):
					OnPropertyChanged(nameof(ScanRotation));
					break;
			}
		}

		protected override void UpdateState()
		{
			// The three flags below derive from the layer permissions and EditingAvailable, so
			// they are raised together after the base update.
			base.UpdateState();
			OnPropertyChanged(nameof(CanEditScanRotation));
			OnPropertyChanged(nameof(CanEditPosition));
			OnPropertyChanged(nameof(TilesetPositionLocked));
		}

		public Length OriginX
		{
			get
			{
				// A missing X coordinate reads as the default value; null is returned only when no
				// layer is set.
				return TileLayer?.Origin.X.GetValueOrDefault().ToRendarioType();
			}
			set
			{
				if (TileLayer != null)
				{
					CheckTileLayerLimitsExistence();
					// A null value is rejected here, unlike in the overlap setters, which ignore
					// null; the message shows the limits with at most four decimals.
					if (value == null || value > TileLayerLimits.OriginMax.ToRendarioType() || value < TileLayerLimits.OriginMin.ToRendarioType())
					{
						throw new ValidationException($"Must be between {TileLayerLimits.OriginMin.ToRendarioType().ToString("0.####")} and {TileLayerLimits.OriginMax.ToRendarioType().ToString("0.####")}");
					}

					// The whole position is rebuilt with only X replaced, carrying over Y, Z, R,
					// AT and BT, then assigned back to the layer.
					var origin = TileLayer.Origin.ToBaseType();
					TileLayer.Origin = new Rendario.Applications.Perseus.Base.Types.Position(value.ToBaseType(), origin.Y, origin.Z, origin.R, origin.AT, origin.BT).ToPluginType();
					OnPropertyChanged(nameof(OriginX));
				}
			}
		}

		public Length OriginY
		{
			get
			{
				return TileLayer?.Origin.Y.GetValueOrDefault().ToRendarioType();
			}
			set
			{
				if (TileLayer != null)
				{
					CheckTileLayerLimitsExistence();
					// Same checks as OriginX; only Y is replaced in the rebuilt position.
					if (value == null || value > TileLayerLimits.OriginMax.ToRendarioType() || value < TileLayerLimits.OriginMin.ToRendarioType())
					{
						throw new ValidationException($"Must be between {TileLayerLimits.OriginMin.ToRendarioType().ToString("0.####")} and {TileLayerLimits.OriginMax.ToRendarioType().ToString("0.####")}");
					}

					var origin = TileLayer.Origin.ToBaseType();
					TileLayer.Origin = new Rendario.Applications.Perseus.Base.Types.Position(origin.X, value.ToBaseType(), origin.Z, origin.R, origin.AT, origin.BT).ToPluginType();
					OnPropertyChanged(nameof(OriginY));
				}
			}
		}

		public Percentage OverlapVertical
		{
			get
			{
				return TileLayer?.VerticalOverlap.ToRendarioType();
			}
			set
			{
				// A null overlap is ignored without raising any notification.
				if (TileLayer != null && value != null)
				{
					CheckTileLayerLimitsExistence();
					var newValue = value.ToDouble();
					if (newValue > TileLayerLimits.OverlapMax || newValue < TileLayerLimits.OverlapMin)
					{
						throw new ValidationException(
							$"Overlap must be between {TileLayerLimits.OverlapMin.ToRendarioType()} and {TileLayerLimits.OverlapMax.ToRendarioType()}");
					}

					// The pixel view is derived from this stored value, so it is raised along with
					// the percentage.
					TileLayer.VerticalOverlap = newValue;
					OnPropertyChanged(nameof(OverlapVertical));
					OnPropertyChanged(nameof(OverlapVerticalPixels));
				}
			}
		}

		public Percentage OverlapHorizontal
		{
			get
			{
				return TileLayer?.HorizontalOverlap.ToRendarioType();
			}
			set
			{
				if (TileLayer != null && value != null)
				{
					CheckTileLayerLimitsExistence();
					if (value.ToDouble() > TileLayerLimits.OverlapMax || value.ToDouble() < TileLayerLimits.OverlapMin)
					{
						throw new ValidationException(
							$"Overlap must be between {TileLayerLimits.OverlapMin.ToRendarioType()} and {TileLayerLimits.OverlapMax.ToRendarioType()}");
					}

					TileLayer.HorizontalOverlap = value.ToDouble();
					OnPropertyChanged(nameof(OverlapHorizontal));
					OnPropertyChanged(nameof(OverlapHorizontalPixels));
				}
			}
		}

		public int? OverlapHorizontalPixels
		{
			get
			{
				// Pixels are the tile width times the stored overlap value, rounded to a whole
				// number.
				return TileLayer != null ? (int)Math.Round(TileLayer.TilePixelWidth * TileLayer.HorizontalOverlap, 0) : null;
			}
			set
			{
				if (TileLayer != null)
				{
					CheckTileLayerLimitsExistence();
					Percentage newOverlap = null;
					if (value != null)
					{
						// start and finish bound, in percent of the tile width, the range of
						// overlaps that round back to the typed pixel count, from value - 0.5 up
						// to just below value + 0.5.
						double start = 100 * (value.Value - 0.5) / TileLayer.TilePixelWidth;
						// Rounding to ten places removes floating-point noise, so a value sitting
						// exactly on a boundary compares as expected.
						start = Math.Round(start, 10);
						double finish = 100 * (value.Value + 0.49999) / TileLayer.TilePixelWidth;
						finish = Math.Round(finish, 10);
						double wholeOverlap = Math.Floor(finish);
						double decimalsOverlap = Math.Floor(finish * 10) / 10;

						double wholeOverlapValue;
						// Prefers the simplest percentage that still rounds back to the typed
						// pixels: first a whole percent, then one decimal. With a width of 1000,
						// 100 px gives start 9.95 and finish about 10.05, so the whole value 10
						// fits. With 105 px, start is 10.45, so 10 is too low and the one-decimal
						// value 10.5 is used.
						if (wholeOverlap >= start)
						{
							wholeOverlapValue = wholeOverlap;
						}
						else if (decimalsOverlap >= start)
						{
							wholeOverlapValue = decimalsOverlap;
						}
						else
						{
							// Reached when neither a whole nor a one-decimal value lies in the
							// range; for example, a width of 10000 and 1 px gives 0.01.
							wholeOverlapValue = Math.Round(100.0 * value.Value / TileLayer.TilePixelWidth, 2);
						}

						newOverlap = new Percentage(wholeOverlapValue);
					}

					// A null pixel value reaches here with no overlap and is rejected; the message
					// gives the limits converted back to pixels.
					if (newOverlap == null || newOverlap.ToDouble() > TileLayerLimits.OverlapMax || newOverlap.ToDouble() < TileLayerLimits.OverlapMin)
					{
						throw new ValidationException(
							$"Value must be between {Math.Round(TileLayer.TilePixelWidth * TileLayerLimits.OverlapMin, 0)} and {Math.Round(TileLayer.TilePixelWidth * TileLayerLimits.OverlapMax, 0)}");
					}

					// Assigning through OverlapHorizontal repeats the range check, stores the
					// value and raises both the percentage and pixel notifications.
					OverlapHorizontal = newOverlap;
				}
			}
		}

		public int? OverlapVerticalPixels
		{
			get
			{
				return TileLayer != null ? (int)Math.Round(TileLayer.TilePixelHeight * TileLayer.VerticalOverlap, 0) : null;
			}
			set
			{
				if (TileLayer != null)
				{
					CheckTileLayerLimitsExistence();
					Percentage newOverlap = null;
					if (value != null)
					{
						// Same conversion and candidate choice as the horizontal setter, using the
						// tile height instead of the width.
						double start = 100 * (value.Value - 0.5) / (TileLayer.TilePixelHeight);
						start = Math.Round(start, 10);
						double finish = (100 * (value.Value + 0.49999) / TileLayer.TilePixelHeight);
						finish = Math.Round(finish, 10);
						double wholeOverlap = Math.Floor(finish);
						double decimalsOverlap = Math.Floor(finish * 10) / 10;

						double wholeOverlapValue;
						if (wholeOverlap >= start)
						{
							wholeOverlapValue = wholeOverlap;
						}
						else if (decimalsOverlap >= start)
						{
							wholeOverlapValue = decimalsOverlap;
						}
						else
						{
							wholeOverlapValue = Math.Round(100.0 * value.Value / TileLayer.TilePixelHeight, 2);
						}

						newOverlap = new Percentage(wholeOverlapValue);
					}

					if (newOverlap == null || newOverlap.ToDouble() > TileLayerLimits.OverlapMax || newOverlap.ToDouble() < TileLayerLimits.OverlapMin)
					{
						throw new ValidationException(
							$"Value must be between {Math.Round(TileLayer.TilePixelHeight * TileLayerLimits.OverlapMin, 0)} and {Math.Round(TileLayer.TilePixelHeight * TileLayerLimits.OverlapMax, 0)}");
					}

					// Assigning through OverlapVertical repeats the range check, stores the value
					// and raises both notifications.
					OverlapVertical = newOverlap;
				}
			}
		}

		public Angle ScanRotation
		{
			get
			{
				return TileLayer?.ScanRotation.ToRendarioType();
			}
			set
			{
				if (TileLayer != null)
				{
					// The setter has no range check and raises no notification; the ScanRotation
					// case in OnModelChanged raises it when the model reports the change.
					TileLayer.ScanRotation = value.ToPluginType();
				}
			}
		}

		public bool CanEditScanRotation
		{
			get
			{
				// Permissions are read only when EditingAvailable is true.
				return EditingAvailable && (TileLayer.Permissions).HasFlag(LayerPermission.EditRotation);
			}
		}

		public bool CanEditPosition
		{
			get
			{
				return EditingAvailable && (TileLayer.Permissions).HasFlag(LayerPermission.Move);
			}
		}

		public bool PositionResetAvailable
		{
			get
			{
				// False when there are no acquisition parameters or when the tileset is flagged as
				// a Maps tileset.
				return SemAcquisitionParameters != null && !SemAcquisitionParameters.IsMapsTileset;
			}
		}

		public bool TilesetPositionLocked
		{
			get
			{
				// Locked when either the move or the rotation permission is missing, so a layer
				// with only one of them still shows as locked.
				return !CanEditScanRotation || !CanEditPosition;
			}

			set
			{
				// The toggle is ignored while editing is unavailable or any job is running.
				if (EditingAvailable && !projectHelper.IsSomeJobRunning)
				{
					if (value)
					{
						ChangeLocationPermissions(false);
					}
					else
					{
						// Unlocking asks for confirmation when the stored setting says to; on
						// Cancel nothing changes and the don't-show-again choice is not saved.
						if (ShowPositionResetMessage)
						{
							var messageResults = messageService.CreateSimpleMessageBoxDialog("Position reset", "This action will result into a new reference position for the image stabilization. It is recommended to take a snapshot to properly define new tile set position. \nTo compensate for a global sample shift, use Global Alignment functionality.",
								ButtonPreset.OkCancel, Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.DialogIcon.Warning);
							messageResults.IsNotAgainVisible = true;
							if (messageResults.ShowDialog() == Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.Result.Ok)
							{
								ShowPositionResetMessage = !messageResults.IsNotAgainChecked;
								ChangeLocationPermissions(true);
							}
						}
						else
						{
							ChangeLocationPermissions(true);
						}
					}
				}

				// Raised in every case, so a refused or cancelled toggle makes the binding read
				// the real permission state again.
				OnPropertyChanged(nameof(TilesetPositionLocked));
			}
		}

		private void ChangeLocationPermissions(bool add)
		{
			if (add)
			{
				// Unlocking grants both permissions. If planes exist, it then unbinds the plane
				// with the highest PlaneIndex from the next plane and resets the long-term drift
				// correction and the last corrections. Only the first plane found with that index
				// is changed.
				TileLayer.Permissions = TileLayer.Permissions.SetFlag(LayerPermission.Move, LayerPermission.EditRotation);
				var planeInfos = SemAcquisitionParameters.ProcessingParameters.PlaneInfos.Values;
				if (planeInfos.Any())
				{
					var lastPlaneInfoIndex = planeInfos.Max(x => x.PlaneIndex);
					planeInfos.First(x => x.PlaneIndex == lastPlaneInfoIndex).IsBoundToNext = false;
					SemAcquisitionParameters.VsAcquisitionParameters.LongTermDriftCorrection = new global::Plugin.SEM.Interfaces.DoublePair();
					SemAcquisitionParameters.VsAcquisitionParameters.LastCorrections.Clear();
				}
			}
			else
			{
				// Locking removes both permissions and leaves the plane and drift data untouched.
				TileLayer.Permissions = TileLayer.Permissions.UnsetFlag(LayerPermission.Move, LayerPermission.EditRotation);
			}
		}

		private bool ShowPositionResetMessage
		{
			// Kept in the stored stabilization settings, so the don't-show-again choice outlives
			// this view model.
			get { return projectHelper.SemSettingsService.Settings.Stabilization.ShowPositionResetWarning; }
			set { projectHelper.SemSettingsService.Settings.Stabilization.ShowPositionResetWarning = value; }
		}

		public bool Visibility
		{
			get
			{
				// Depends only on TileLayer; the CurrentJobType case raises it again, but the
				// value it returns does not depend on the job type.
				return TileLayer != null;
			}
		}
	}
}
