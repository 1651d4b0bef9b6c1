/*
 * Serves as an abstract base for SEM imaging settings, exposing ranges for tiles, field width,
 * working distance, dwell time, line integration and scan interlacing. The ranges start from field
 * initializers. UpdateBeamSpecificProperties replaces them with values queried from the microscope
 * when it is connected and offers the beam. When it is not connected, lacks the beam or throws,
 * hard-coded fallbacks are used instead, and RaiseLimitsChanged then notifies the limit
 * properties. Connection state follows the manager's IsConnectedChanged event through the
 * dispatcher. Each change refreshes the values for the current BeamType and re-notifies the Can*
 * editing flags. Derived classes supply BeamType, Rows, Columns and TileHfw, which the grid limits
 * use.
 */
using Maps.Common.Extensions;
using Maps.LoggingService;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;

using Plugin.SEM.Infrastructure;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
	public abstract class SemImagingViewModel : ViewModelBase
	{
		/// <summary>
		/// May be null. UpdateBeamSpecificProperties touches it only while MicroscopeIsConnected is
		/// true, and that can become true only through a non-null manager.
		/// </summary>
		protected readonly global::Plugin.SEM.Interfaces.ISemMicroscopeManager semMicroscopeManager;
		protected readonly IDispatcherService dispatcherService;
		protected readonly Maps.Plugins.Interfaces.IServiceLocator serviceFactory;
		
		public abstract Rendario.Common.Metadata.BeamType BeamType { get; set; }
		public abstract uint Rows { get; set; }
		public abstract uint Columns { get; set; }
		public abstract Rendario.Types.Length TileHfw { get; set; }
		/// <summary>
		/// These initial limits apply until UpdateBeamSpecificProperties first runs. They differ
		/// from its fallbacks, for example a 400 µm HFW maximum here versus 10 mm there.
		/// </summary>
		private Rendario.Applications.SAL.Limits<Rendario.Types.Length> hfwLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Length>(new Rendario.Types.Length(100.0, Rendario.Types.LinearUnit.Nanometers), new Rendario.Types.Length(400.0, Rendario.Types.LinearUnit.Micrometers));
		private Rendario.Applications.SAL.Limits<Rendario.Types.Length> wdLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Length>(new Rendario.Types.Length(1.0, Rendario.Types.LinearUnit.Millimeters), new Rendario.Types.Length(12.0, Rendario.Types.LinearUnit.Millimeters));
		private Rendario.Applications.SAL.Limits<Rendario.Types.Dwell> dwellTimeLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Dwell>(new Rendario.Types.Dwell(50.0, Rendario.Types.TimeUnit.NanoSeconds), new Rendario.Types.Dwell(1.0, Rendario.Types.TimeUnit.MilliSeconds));
		/// <summary>
		/// byte.MaxValue makes the upper bound 255.
		/// </summary>
		private Rendario.Applications.SAL.Limits<int> lineIntegrationLimits = new Rendario.Applications.SAL.Limits<int>(1, byte.MaxValue);
		private Rendario.Applications.SAL.Limits<int> scanInterlacingLimits = new Rendario.Applications.SAL.Limits<int>(1, byte.MaxValue);

		/// <summary>
		/// Nothing here fills AvailableResolutions or DwellTimeList; they stay null until
		/// UpdateBeamSpecificProperties runs.
		/// </summary>
		protected SemImagingViewModel(global::Plugin.SEM.Interfaces.ISemMicroscopeManager microscopeManager, IDispatcherService dispatcherService, Maps.Plugins.Interfaces.IServiceLocator serviceFactory)
		{
			this.serviceFactory = serviceFactory;
			this.dispatcherService = dispatcherService;
			semMicroscopeManager = microscopeManager;

			if (semMicroscopeManager != null)
			{
				AvailableBeams = semMicroscopeManager.AvailableBeams;
			}
			else
			{
				// when we log on with an invalid user we can get here and semMicroscopeManager is null
				AvailableBeams = new System.Collections.Generic.List<Rendario.Common.Metadata.BeamType> { Rendario.Common.Metadata.BeamType.Sem, Rendario.Common.Metadata.BeamType.Ion };
			}

			if (semMicroscopeManager != null)
			{
				semMicroscopeManager.IsConnectedChanged += SemMicroscopeManager_IsConnectedChanged;
				// If the manager is already connected, the setter sees a change and calls
				// UpdateBeamSpecificProperties(BeamType) inside this constructor, which is before
				// a derived class's constructor body has run.
				MicroscopeIsConnected = semMicroscopeManager.IsConnected;
			}
			else
			{
				// false equals the field default, so the setter raises nothing.
				MicroscopeIsConnected = false;
			}
		}

		#region command methods
		private void SemMicroscopeManager_IsConnectedChanged(object sender, EventArgs e)
		{
			// Queued through the dispatcher, so the property and limit updates run there rather
			// than inside the event call.
			dispatcherService.BeginInvoke(new Action(() =>
			{
				MicroscopeIsConnected = semMicroscopeManager.IsConnected;
			}));
		}
		#endregion

		#region DisableChangingAvailableBeams
		private bool microscopeIsConnected = false;
		public bool MicroscopeIsConnected
		{
			get { return microscopeIsConnected; }
			private set
			{
				// Only a real change refreshes the limits and notifications; repeated events
				// reporting the same state do nothing.
				if (microscopeIsConnected != value)
				{
					microscopeIsConnected = value;
					OnPropertyChanged("MicroscopeIsConnected");

					// Refreshes the values for the current beam: live values once connected,
					// fallback defaults after a disconnect.
					UpdateBeamSpecificProperties(BeamType);

					// notify interested controls to re-query on this viewmodel
					OnPropertyChanged("CanEditAvailableBeams");
					OnPropertyChanged("CanEditScanInterlacingSupported");
					OnPropertyChanged("CanEditLineIntegrationSupported");
				}
			}
		}
		#endregion

		#region beam-specific properties
		protected virtual void UpdateBeamSpecificProperties(Rendario.Common.Metadata.BeamType beamType)
		{
			// only try to update values if the microscope is connected 
			if (MicroscopeIsConnected)
			{
				try
				{
					// A beam the microscope doesn't list falls through to the defaults below, as
					// does any exception.
					if (semMicroscopeManager.AvailableBeams.Contains(beamType))
					{
						AvailableResolutions = semMicroscopeManager.Acquisition.GetAvailableResolutions(beamType);
	
						var apiHfwLimits = semMicroscopeManager.GetHfwLimits(beamType);
						// The microscope's limit types are converted into Rendario lengths before
						// being stored.
						hfwLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Length>(apiHfwLimits.Min.ToRendarioType(), apiHfwLimits.Max.ToRendarioType());

						var apiWdLimits = semMicroscopeManager.GetWorkingDistanceLimits(beamType); 
						wdLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Length>(apiWdLimits.Min.ToRendarioType(), apiWdLimits.Max.ToRendarioType());

						var apiDwellLimits = semMicroscopeManager.Acquisition.GetDwellTimeLimits(beamType);
						dwellTimeLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Dwell>(apiDwellLimits.Min.ToRendarioType(), apiDwellLimits.Max.ToRendarioType());
						
						var apiDwellList = semMicroscopeManager.Acquisition.GetDwellTimeList(beamType);
						var newDwellList = new List<Rendario.Types.Dwell>();
						foreach (var item in apiDwellList)
						{
							newDwellList.Add(item.ToRendarioType());
						}
						DwellTimeList = new ReadOnlyCollection<Rendario.Types.Dwell>(newDwellList);

						LineIntegrationSupported = semMicroscopeManager.Acquisition.IsLineIntegrationSupported(beamType);
						// When line integration isn't supported, the previous limits stay in
						// place; scan interlacing is handled the same way below.
						if (LineIntegrationSupported)
						{
							lineIntegrationLimits = semMicroscopeManager.Acquisition.GetLineIntegrationLimits(beamType);
						}

						ScanInterlacingSupported = semMicroscopeManager.Acquisition.IsScanInterlacingSupported(beamType);
						if (ScanInterlacingSupported)
						{
							scanInterlacingLimits = semMicroscopeManager.Acquisition.GetScanInterlacingLimits(beamType);
						}

						RaiseLimitsChanged();
						// Returns early, so the defaults block is skipped on success.
						return;
					}
				}
				catch (Exception e)
				{
					Log.Error(this, "Exception thrown while updating beam specific properties from microscope", e);
				}
			}

			// exception or not supported -> give reasonable defaults
			{
				// These fallbacks also mark line integration and scan interlacing as supported,
				// with interlacing limited to 1 through 8.
				AvailableResolutions = new System.Collections.ObjectModel.ReadOnlyCollection<Rendario.Applications.SAL.ScanResolution>(new List<Rendario.Applications.SAL.ScanResolution>
				{
					new Rendario.Applications.SAL.ScanResolution(512, 442),
					new Rendario.Applications.SAL.ScanResolution(1024, 884),
					new Rendario.Applications.SAL.ScanResolution(2048, 1768),
					new Rendario.Applications.SAL.ScanResolution(4096, 3536),
					new Rendario.Applications.SAL.ScanResolution(768, 512),
					new Rendario.Applications.SAL.ScanResolution(1536, 1024),
					new Rendario.Applications.SAL.ScanResolution(3072, 2048),
					new Rendario.Applications.SAL.ScanResolution(6144, 4096),
					new Rendario.Applications.SAL.ScanResolution(4096, 4096),
					new Rendario.Applications.SAL.ScanResolution(8192, 8192)
				});

				var newDwellList = new List<Rendario.Types.Dwell>
				{
					new Rendario.Types.Dwell(300, Rendario.Types.TimeUnit.NanoSeconds),
					new Rendario.Types.Dwell(1, Rendario.Types.TimeUnit.MicroSeconds),
					new Rendario.Types.Dwell(3, Rendario.Types.TimeUnit.MicroSeconds),
					new Rendario.Types.Dwell(10, Rendario.Types.TimeUnit.MicroSeconds),
					new Rendario.Types.Dwell(30, Rendario.Types.TimeUnit.MicroSeconds),
					new Rendario.Types.Dwell(100, Rendario.Types.TimeUnit.MicroSeconds),
					new Rendario.Types.Dwell(300, Rendario.Types.TimeUnit.MicroSeconds),
					new Rendario.Types.Dwell(500, Rendario.Types.TimeUnit.MicroSeconds),
					new Rendario.Types.Dwell(1, Rendario.Types.TimeUnit.MilliSeconds)
				};

				DwellTimeList = new System.Collections.ObjectModel.ReadOnlyCollection<Rendario.Types.Dwell>(newDwellList);
				// Example: after a disconnect, TileHfwMax becomes 10 mm and WorkingDistanceMin
				// becomes 0.5 mm, instead of the initial 400 µm and 1 mm.
				hfwLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Length>(new Rendario.Types.Length(100, Rendario.Types.LinearUnit.Nanometers), new Rendario.Types.Length(10, Rendario.Types.LinearUnit.Millimeters));
				wdLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Length>(new Rendario.Types.Length(0.5, Rendario.Types.LinearUnit.Millimeters), new Rendario.Types.Length(100, Rendario.Types.LinearUnit.Millimeters));
				dwellTimeLimits = new Rendario.Applications.SAL.Limits<Rendario.Types.Dwell>(new Rendario.Types.Dwell(50, Rendario.Types.TimeUnit.NanoSeconds), new Rendario.Types.Dwell(1, Rendario.Types.TimeUnit.MilliSeconds));
				LineIntegrationSupported = true;
				lineIntegrationLimits = new Rendario.Applications.SAL.Limits<int>(1, 255);
				ScanInterlacingSupported = true;
				scanInterlacingLimits = new Rendario.Applications.SAL.Limits<int>(1, 8);
			}
			RaiseLimitsChanged();
		}

		private void RaiseLimitsChanged()
		{
			// TotalHfwMax isn't in this list, because it depends on Rows, Columns and TileHfw
			// rather than on the stored limits.
			foreach (var name in new[] { nameof(TileHfwMax), nameof(TileHfwMin), nameof(TotalHfwMin), nameof(WorkingDistanceMax), nameof(WorkingDistanceMin), nameof(DwellTimeMax), nameof(DwellTimeMin), nameof(LineIntegrationMax), nameof(LineIntegrationMin), nameof(ScanInterlacingMax), nameof(ScanInterlacingMin) })
			{
				OnPropertyChanged(name);
			}
		}

		private ReadOnlyCollection<Rendario.Applications.SAL.ScanResolution> availableResolutions;
		public ReadOnlyCollection<Rendario.Applications.SAL.ScanResolution> AvailableResolutions
		{ 
			get { return availableResolutions; }
			set
			{
				availableResolutions = value;
				OnPropertyChanged("AvailableResolutions");
			}
		}

		/// <summary>
		/// The beam list, interlacing support and line-integration support are editable only while
		/// connected; the MicroscopeIsConnected setter re-notifies all three.
		/// </summary>
		public bool CanEditAvailableBeams
		{
			get { return MicroscopeIsConnected; }
		}
		private IList<Rendario.Common.Metadata.BeamType> availableBeams;
		public IList<Rendario.Common.Metadata.BeamType> AvailableBeams { 
			get { return availableBeams; }
			private set
			{
				availableBeams = value;
				OnPropertyChanged("AvailableBeams");
			}
		}

		public bool CanEditScanInterlacingSupported
		{
			get { return MicroscopeIsConnected; }
		}
		private bool scanInterlacingSupported;
		public bool ScanInterlacingSupported
		{
			get { return scanInterlacingSupported; }
			set
			{
				if (scanInterlacingSupported != value)
				{
					scanInterlacingSupported = value;
					OnPropertyChanged("ScanInterlacingSupported");
				}
			}
		}

		public bool CanEditLineIntegrationSupported
		{
			get { return MicroscopeIsConnected; }
		}
		private bool lineIntegrationSupported;
		public bool LineIntegrationSupported
		{
			get { return lineIntegrationSupported; }
			set
			{
				if (lineIntegrationSupported != value)
				{
					lineIntegrationSupported = value;
					OnPropertyChanged("LineIntegrationSupported");
				}
			}
		}
		#endregion

		#region parameter min/max

		/// <summary>
		/// A cap on the total tile count, shared by ColumnsMax and RowsMax.
		/// </summary>
		public static uint TilesMax
		{
			get { return 10000; }
		}
		public uint ColumnsMin
		{
			get
			{
				return 1;
			}
		}
		public uint ColumnsMax
		{
			get
			{
				// Integer division: with Rows = 3, 10000 / 3 gives 3333. Rows must be at least 1,
				// because uint division by zero throws; RowsMax follows the same rule with
				// Columns.
				return TilesMax / Rows;
			}
		}

		public uint RowsMin
		{
			get
			{
				return 1;
			}
		}
		public uint RowsMax
		{
			get
			{
				return TilesMax / Columns;
			}
		}

		public Rendario.Types.Percentage OverlapMax
		{
			get
			{
				return new Rendario.Types.Percentage(80);
			}
		}
		public Rendario.Types.Percentage OverlapMin
		{
			get
			{
				return new Rendario.Types.Percentage(0);
			}
		}

		public Rendario.Types.Length TileHfwMax
		{
			get { return hfwLimits.Max; }
		}
		public Rendario.Types.Length TileHfwMin
		{
			get { return hfwLimits.Min; }
		}

		public Rendario.Types.Length TotalHfwMin
		{
			get
			{
				// One column of the smallest tile, so this equals TileHfwMin.
				return TileHfwMin * ColumnsMin;
			}
		}
		public Rendario.Types.Length TotalHfwMax
		{
			get
			{
				// Finds the side of the largest grid with this row-to-column ratio that fits
				// TilesMax. Example: Rows 2 and Columns 1 give sqrt(10000 / 2) = 70.7, floored to
				// 70, so the maximum is 70 × TileHfw.
				double dim = Math.Floor(Math.Sqrt(TilesMax / (Rows / (double)Columns)));
				return TileHfw * dim;
			}
		}

		public Rendario.Types.Length WorkingDistanceMax
		{
			get { return wdLimits.Max; }
		}
		public Rendario.Types.Length WorkingDistanceMin
		{
			get { return wdLimits.Min; }
		}

		public Rendario.Types.Dwell DwellTimeMax
		{
			get { return dwellTimeLimits.Max; }
		}
		public Rendario.Types.Dwell DwellTimeMin
		{
			get { return dwellTimeLimits.Min; }
		}

		public uint NumberOfFramesMin
		{
			get { return 1; }
		}
		/// <summary>
		/// The frame-count range is fixed and isn't updated from the microscope.
		/// </summary>
		public uint NumberOfFramesMax
		{
			get { return 256; }
		}

		public int LineIntegrationMax
		{
			get { return lineIntegrationLimits.Max; }
		}
		public int LineIntegrationMin
		{
			get { return lineIntegrationLimits.Min; }
		}

		public int ScanInterlacingMax
		{
			get { return scanInterlacingLimits.Max; }
		}
		public int ScanInterlacingMin
		{
			get { return scanInterlacingLimits.Min; }
		}

		private ReadOnlyCollection<Rendario.Types.Dwell> dwellTimeList;
		public ReadOnlyCollection<Rendario.Types.Dwell> DwellTimeList
		{
			get
			{
				return dwellTimeList;
			}
			private set
			{
				// Compares by reference, so a new collection always notifies, even when its
				// contents are the same.
				if (dwellTimeList != value)
				{
					dwellTimeList = value;
					OnPropertyChanged("DwellTimeList");
				}
			}
		}
		#endregion
	}
}
