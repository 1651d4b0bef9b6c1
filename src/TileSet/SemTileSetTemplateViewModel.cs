/*
 * Presents one tile set template for editing, exposing tile-layer geometry (Hfw, rows, columns,
 * overlap, pixel depth) and acquisition settings (beam, resolution, dwell, frame count). Most
 * setters compare against the stored value, check range limits from the base class, and throw
 * ValidationException when a value is out of range. Values are written straight into the
 * template's TileLayer or its SemAcquisitionParameters, and PropertyChanged is then raised. The
 * constructor subscribes to microscope limit events and to parameter changes. A limit change for
 * the current beam reruns UpdateBeamSpecificProperties, which re-picks the resolution entry
 * matching the tile pixel size. The boolean "Checked" properties switch optional settings on with
 * a default value or off with null.
 */
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Helpers;
using Rendario.Common.Metadata;
using Rendario.Types;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.TileLayer;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.EventArgs;
using Plugin.SEM.Model.Hardware;
using Plugin.SEM.Model.Project;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using F = Plugin.SEM.Model.Project.TilesetSettings.TilesetHelpers;
using static System.FormattableString;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet
{
   /// <summary>
   /// ViewModel for our tileset data for Perseus.
   /// </summary>
   public class SemTileSetTemplateViewModel : SemImagingViewModel, IPluginDescriptor
   {
      #region data

      private readonly ITileLayer tileLayer;
      private readonly ITileSetTemplate template;
      private readonly SemAcquisitionParameters acquisitionParameters;
      private readonly ITileSetTemplatesService templateService;
      private readonly ISemMicroscopeManager microscopeManager;
      private readonly ISemProjectHelper projectHelper;
      /// <summary>
      /// Cached entry of AvailableResolutions that matches the parameters' width and height; null
      /// means no resolution is selected.
      /// </summary>
      private Rendario.Applications.SAL.ScanResolution? scanResolution;

      #endregion

      #region constructor

      /// <summary>
      /// Create our Tileset bound to the given ITileSetTemplate.
      /// </summary>
      /// <param name="template">
      /// The ITileSetTemplate containing the data to be bound.
      /// </param>
      public SemTileSetTemplateViewModel(ISemMicroscopeManager microscopeManager,
                                  IDispatcherService dispatcherService,
                                  ITileSetTemplate template, 
                                  IServiceLocator serviceFactory,
                                  ITileSetTemplatesService templateService,
                                  ISemProjectHelper projectHelper)
                     : base(microscopeManager,
                                 dispatcherService,
                                 serviceFactory)
      {       
         this.template = template;
         this.templateService = templateService;
         this.projectHelper = projectHelper;
         this.microscopeManager = microscopeManager;

         this.tileLayer = template.TileLayer;
         // If the template's plugin parameters are not SemAcquisitionParameters, this field is
         // null, and the parameter-backed properties fall back: BeamType reports MultiBeam,
         // DwellTime reports null, and CanEditNumberOfFrames reports false.
         this.acquisitionParameters = template.PluginParametersObject as SemAcquisitionParameters;

         // A stored beam type the microscope does not offer is replaced with the current beam
         // before the beam-specific limits and resolutions are computed below.
         if (this.microscopeManager != null &&
             this.SemAcquisitionParameters != null &&
             !this.microscopeManager.AvailableBeams.Contains(this.SemAcquisitionParameters.BeamType))
         {
            this.SemAcquisitionParameters.BeamType = microscopeManager.CurrentBeamType;
         }

         if (this.microscopeManager != null)
         {
            this.microscopeManager.WorkingDistanceLimitsChanged += Microscope_WorkingDistanceLimitsChanged;
            this.microscopeManager.HfwLimitsChanged += Microscope_HfwLimitsChanged;
            this.microscopeManager.DwellTimeLimitsChanged += Microscope_DwellTimeLimitsChanged;
            this.microscopeManager.LineIntegrationLimitsChanged += Microscope_LineIntegrationLimitsChanged;
            this.microscopeManager.ScanInterlacingLimitsChanged += Microscope_ScanInterlacingLimitsChanged;
         }

         if (this.SemAcquisitionParameters != null)
         {
            // Selects the initial ScanResolution from the tile layer's pixel width and height
            // before listening for parameter changes.
            this.UpdateBeamSpecificProperties(this.SemAcquisitionParameters.BeamType);
            this.SemAcquisitionParameters.PropertyChanged += SemAcquisitionParameters_PropertyChanged;
         }
      }

      #endregion

      #region properties

      public ITileLayer TileLayer { get { return tileLayer; } }

      private SemAcquisitionParameters SemAcquisitionParameters { get { return acquisitionParameters; } }

      /// <summary>
      /// Keeps this view model in step with edits made directly on the parameters object, mapping
      /// each changed parameter name to the view-model properties that depend on it.
      /// </summary>
      private void SemAcquisitionParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(SemAcquisitionParameters.ScanResolution))
         {
            OnPropertyChanged(nameof(Use16bitEnabled));
            // The &= operator can only clear the flag. For example, if Use16bit is true and the
            // new resolution is a big snapshot, the result is true & false, so the pixel format
            // switches to Gray8; a false flag is never set to true here.
            Use16bit &= !SemAcquisitionParameters.ScanResolution.IsBigSnapshot();
         }

         if (e.PropertyName == nameof(SemAcquisitionParameters.ScanResolution) &&
            AvailableResolutions != null)
         {
            TileLayer.SetScanResolution(SemAcquisitionParameters.ScanResolution.Width,
                                       SemAcquisitionParameters.ScanResolution.Height);

            // When no available entry has the same width and height, scanResolution keeps its
            // previous value, although the tile layer already received the new size.
            foreach (var res in AvailableResolutions)
            {
               if (res.Width == SemAcquisitionParameters.ScanResolution.Width &&
                   res.Height == SemAcquisitionParameters.ScanResolution.Height)
               {
                  scanResolution = res;
                  break;
               }
            }
         }
         if (e.PropertyName == nameof(SemAcquisitionParameters.DwellTime))
         {
            OnPropertyChanged(nameof(DwellTime));
         }
         if (e.PropertyName == nameof(SemAcquisitionParameters.MeaSettings))
         {
            OnPropertyChanged(nameof(NumberOfFrames));
         }
      }

      public bool IsNotFactory { get { return !this.template.IsFactory; } }
      #endregion

      #region functions
      /// <summary>
      /// Gets or sets a value indicating the resolution settings.
      /// This value can be null in which case indicates that the
      /// resolution is at the project default.
      /// </summary>
#nullable enable
      public Rendario.Applications.SAL.ScanResolution? ScanResolution
      {
         get
         {
            return this.scanResolution;
         }

         set
         {
            // Only width and height are compared. An equal size is a no-op even for a different
            // instance, and null versus any value counts as a change because the lifted int?
            // comparison treats null as unequal.
            if (this.scanResolution?.Width != value?.Width ||
                this.scanResolution?.Height != value?.Height)
            {
               if (this.SemAcquisitionParameters != null)
               {
                  this.scanResolution = value;
                  // A null selection is stored in the parameters as ScanResolution.NULL, and the
                  // tile layer receives that entry's width and height. Without parameters, the
                  // field is left unchanged, but PropertyChanged is still raised.
                  this.SemAcquisitionParameters.ScanResolution = this.scanResolution ?? Rendario.Applications.SAL.ScanResolution.NULL;
                  this.TileLayer.SetScanResolution(this.SemAcquisitionParameters.ScanResolution.Width,
                                                  this.SemAcquisitionParameters.ScanResolution.Height);
               }
               this.OnPropertyChanged();
            }
         }
      }
#nullable disable
      /// <summary>
      /// Gets or sets a value indicating whether we have
      /// resolution settings or not.
      /// </summary>
      public bool ResolutionChecked
      {
         get
         {
            return this.ScanResolution != null;
         }
         set
         {
            if (this.ResolutionChecked != value)
            {
               if (value)
               {
                  // Checking the option selects the first available resolution; First throws
                  // InvalidOperationException if AvailableResolutions is empty.
                  this.ScanResolution = this.AvailableResolutions.First();
               }
               else
               {
                  this.ScanResolution = null;
               }

               this.OnPropertyChanged();
            }
         }
      }

      public bool TileHfwChecked
      {
         get
         {
            return TileHfw != null;
         }
         set
         {
            if (TileHfwChecked != value)
            {
               if (value)
               {
                  // The 100 µm default goes through the TileHfw setter, so it is range-checked and
                  // throws ValidationException if it lies outside TileHfwMin to TileHfwMax.
                  TileHfw = new Length(100, LinearUnit.Micrometers);
               }
               else
               {
                  TileHfw = null;
               }

               OnPropertyChanged();
            }
         }
      }


     
      public override Length TileHfw
      {
         get
         {
            // The tile layer stores Length.Empty, not null, for an absent Hfw; the getter maps
            // Empty to null and the setter maps null back to Empty, so TileHfwChecked is false
            // exactly when the layer holds Empty.
            if (Rendario.Applications.Perseus.Base.Types.Length.Empty != this.TileLayer.TileHfw.ToBaseType())
               return this.TileLayer.TileHfw.ToRendarioType();
            return null;
         }
         set
         { 
            if (this.TileLayer.TileHfw.ToRendarioType() != value)
            {
               if (value != null)
               {
                  // The bounds are inclusive: values equal to TileHfwMin or TileHfwMax are
                  // accepted, and a rejected value leaves the tile layer unchanged.
                  if (value > TileHfwMax || value < TileHfwMin)
                  {
                     throw new ValidationException($"Must be between {this.TileHfwMin} and {this.TileHfwMax}");
                  }
                  this.TileLayer.TileHfw = value.ToBaseType().ToPluginType();
               }
               else
               {
                  this.TileLayer.TileHfw = Rendario.Applications.Perseus.Base.Types.Length.Empty.ToPluginType();
               }
               this.OnPropertyChanged();
            }
         }
      }

      public override uint Rows
      {
         get
         {
            return this.TileLayer.Rows;
         }
         set
         {
            if (this.TileLayer.Rows != value)
            {
               // The range check happens before the write, so an invalid row count throws and the
               // tile layer keeps its old Rows; the message also reports TilesMax.
               if (value > this.RowsMax || value < this.RowsMin)
               {
                  throw new ValidationException($"Must be between {this.RowsMin} and {this.RowsMax}. Maximum tile count is {TilesMax}.");
               }                  
                  this.TileLayer.Rows = value;
                  this.OnPropertyChanged();
            }
         }
      }

      public override uint Columns
      {
         get
         {
            return this.TileLayer.Columns;
         }
         set
         {
            if (this.TileLayer.Columns != value)
            {
               if (value > this.ColumnsMax || value < this.ColumnsMin)
               {
                  throw new ValidationException($"Must be between {this.ColumnsMin} and {this.ColumnsMax}. Maximum tile count is {TilesMax}.");
               }
                  this.TileLayer.Columns = value;
                  this.OnPropertyChanged();
            }
         }
      }

      public Percentage OverlapHorizontal
      {
         get
         {
            // The tile layer stores overlap as a fraction, and the view shows it as a percentage.
            // A stored 0.1 reads as 10%, and setting 25% stores 0.25.
            return new Percentage(this.TileLayer.HorizontalOverlap * 100);
         }
         set
         {
            if (new Percentage(this.TileLayer.HorizontalOverlap * 100) != value)
            {
               if (value > OverlapMax || value < OverlapMin)
               {
                  throw new ValidationException($"Must be between {this.OverlapMin} and {this.OverlapMax}");
               }
               this.TileLayer.HorizontalOverlap = value.RawValue / 100;
               OnPropertyChanged();
            }
         }
      }

      public Percentage OverlapVertical
      {
         get
         {
            return new Percentage(this.TileLayer.VerticalOverlap * 100);
         }
         set
         {
            if (new Percentage(this.TileLayer.VerticalOverlap * 100) != value)
            {
               if (value > OverlapMax || value < OverlapMin)
               {
                  throw new ValidationException($"Must be between {this.OverlapMin} and {this.OverlapMax}");
               }
               this.TileLayer.VerticalOverlap = value.RawValue / 100;
               OnPropertyChanged();
            }
         }
      }

      /// <summary>
      /// After the base update, the resolution is rebuilt from the tile layer's pixel size and
      /// matched against AvailableResolutions. The field is set directly, so nothing is written
      /// back to the parameters or the tile layer. The loop does not break, so if several entries
      /// are equal, the last one is kept and a notification is raised for each match.
      /// </summary>
      protected override void UpdateBeamSpecificProperties(BeamType beamType)
      {
         base.UpdateBeamSpecificProperties(beamType);
         if (this.TileLayer != null)
         {
            Rendario.Applications.SAL.ScanResolution currentResolution =
               new Rendario.Applications.SAL.ScanResolution(
                  this.TileLayer.TilePixelWidth,
                  this.TileLayer.TilePixelHeight);

            foreach (Rendario.Applications.SAL.ScanResolution resolution in this.AvailableResolutions)
            {
               if (resolution.Equals(currentResolution))
               {
                  this.scanResolution = resolution;
                  this.OnPropertyChanged(nameof(this.ScanResolution));
               }
            }
         }
      }

      public bool CanEditDwellChecked
      {
         get
         {
            // Depends on the inherited semMicroscopeManager, not on this class's own
            // microscopeManager field.
            return this.semMicroscopeManager != null;
         }
      }

      public bool DwellChecked
      {
         get
         {
            return this.DwellTime != null;
         }
         set
         {
            if (this.DwellChecked != value)
            {
               if (value)
               {
                  // Enabling dwell sets a 1 µs default through the DwellTime setter, so it is
                  // range-checked, and it has no effect when there are no acquisition parameters.
                  this.DwellTime = new Dwell(1, TimeUnit.MicroSeconds);
               }
               else
               {
                  this.DwellTime = null;
               }

               this.OnPropertyChanged();
            }
         }
      }

      public bool CanEditBeamType
      {
         get
         {
            return this.semMicroscopeManager != null;
         }
      }

      public override BeamType BeamType
      {
         get
         {
            if (this.SemAcquisitionParameters != null)
            {
               return SemAcquisitionParameters.BeamType;
            }
            // MultiBeam is only a fallback reading when there are no parameters; in that case the
            // setter ignores every assignment.
            return BeamType.MultiBeam;
         }
         set
         {
            if (this.SemAcquisitionParameters != null &&
                this.SemAcquisitionParameters.BeamType != value)
            {
               SemAcquisitionParameters.BeamType = value;
               // The new beam is stored first; UpdateBeamSpecificProperties then refreshes the
               // beam-dependent values and re-picks the matching resolution.
               this.UpdateBeamSpecificProperties(value);
               this.OnPropertyChanged();
            }
         }
      }

      /// <summary>
      /// Gets a value indicating whether the NumberOfFrames
      /// can be edited.
      /// </summary>
      public bool CanEditNumberOfFrames { get { return this.SemAcquisitionParameters != null; } }

      /// <summary>
      /// Gets a value indicating whether the textbox for NumberOfFrames
      /// can be edited.
      /// </summary>
      public bool CanEditNumberOfFramesTextBox { get { return CanEditNumberOfFrames && NumberOfFramesChecked; } }

      /// <summary>
      /// Gets or sets the Number of Frames to display
      /// at each tile location (for TruView).
      /// </summary>
      public string NumberOfFrames
      {
         get
         {
            if (this.SemAcquisitionParameters != null &&
                this.NumberOfFramesChecked)
            {
               // When the settings report one or more used energy levels, the combined
               // NumberOfFramesString is shown; otherwise only ReferenceNumberOfFrames is shown as
               // plain text.
               if (SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels > 0)
               {
                  return SemAcquisitionParameters.MeaSettings.NumberOfFramesString;
               }
               else
               {
                  return SemAcquisitionParameters.MeaSettings.ReferenceNumberOfFrames.ToString();
               }
            }
            return null;
         }
         set
         {
            // The change test compares against NumberOfFramesString. Parsing and range checking
            // are done by F.UpdateNumberOfFramesFromString, and a false result becomes a
            // ValidationException. A null value skips the update but still raises both
            // notifications.
            if (this.SemAcquisitionParameters != null &&
                SemAcquisitionParameters.MeaSettings.NumberOfFramesString != value)
            {
               if (value != null)
               {
                  if (!F.UpdateNumberOfFramesFromString(value, SemAcquisitionParameters.MeaSettings, this.NumberOfFramesMin, this.NumberOfFramesMax))
                  {
                     throw new ValidationException($"Must be between {this.NumberOfFramesMin} and {this.NumberOfFramesMax}");
                  }
               }

               OnPropertyChanged(nameof(NumberOfFrames));
               this.OnPropertyChanged(nameof(CanEditNumberOfFramesTextBox));
            }
         }
      }

      public bool NumberOfFramesChecked
      {
         get
         {
            // Reports true when the parameters or their settings are missing.
            return this.SemAcquisitionParameters == null ||
                   this.SemAcquisitionParameters.MeaSettings == null ||
                   this.SemAcquisitionParameters.MeaSettings.UseNumberOfFrames;
         }
         set
         {
            if (this.NumberOfFramesChecked != value)
            {
               if (!value)
               {
                  // When unchecking, the count is reset to "1" while UseNumberOfFrames is still
                  // true. The reset goes through the NumberOfFrames setter, so it is checked
                  // against NumberOfFramesMin and NumberOfFramesMax before the flag is cleared.
                  this.NumberOfFrames = (1).ToString();
               }
               this.SemAcquisitionParameters?.MeaSettings?.UseNumberOfFrames = value;
               this.OnPropertyChanged();
               this.OnPropertyChanged(nameof(CanEditNumberOfFramesTextBox));
               this.OnPropertyChanged(nameof(NumberOfFrames));
            }
         }
      }

      public bool CanEditDwellTime
      {
         get
         {
            return this.DwellChecked &&
                    this.semMicroscopeManager != null;
         }
      }

      public Dwell DwellTime
      {
         get
         {
            if (this.SemAcquisitionParameters != null)
            {
               return this.SemAcquisitionParameters.DwellTime;
            }
            return null;
         }
         set
         {
            if (this.SemAcquisitionParameters != null &&
                this.SemAcquisitionParameters.DwellTime != value)
            {
               if (value != null)
               {
                  if (value > this.DwellTimeMax ||
                      value < this.DwellTimeMin)
                  {
                     // Limits are printed with at most four decimals, so a limit of 0.10000 is
                     // shown as "0.1"; the bounds themselves are inclusive.
                     throw new ValidationException($"Must be between {this.DwellTimeMin.ToString("0.####")} and {this.DwellTimeMax.ToString("0.####")}");
                  }
                  this.SemAcquisitionParameters.DwellTime = value;
               }
               else
               {
                  SemAcquisitionParameters.DwellTime = null;
               }

               this.OnPropertyChanged();
               this.OnPropertyChanged(nameof(this.CanEditDwellTime));
            }
         }
      }

      /// <summary>
      /// Gets a value indicating whether the 16-bit option is available.
      /// </summary>
      public bool Use16bitEnabled
      {
         get
         {
            // 16-bit output is unavailable when no resolution is selected or when the selected one
            // is a big snapshot.
            if (this.ScanResolution.HasValue)
            {
               return !this.ScanResolution.Value.IsBigSnapshot();
            }
            else
            {
               return false;
            }
         }
      }

      /// <summary>
      /// Gets or sets a value indicating Gray16(1) or Gray8(0)
      /// </summary>  
      public bool Use16bit
      {
         get
         {
            // Bit depth has no separate state: it is read from the tile layer's pixel format,
            // where 16 bits means Gray16. The setter does not consult Use16bitEnabled and raises a
            // notification even when the format is unchanged.
            return TileLayer.PixelFormat.BitsPerPixel == 16;
         }
         set
         {
            TileLayer.PixelFormat = value ? PixelFormats.Gray16 : PixelFormats.Gray8;

            this.OnPropertyChanged(nameof(Use16bit));
         }
      }

     

      /// <summary>
      /// Events for a beam other than the one currently selected are ignored; the five limit
      /// handlers all work the same way and differ only in the event they handle.
      /// </summary>
      private void Microscope_WorkingDistanceLimitsChanged(object sender, LimitsChangeEventArgs<Rendario.Common.Quantities.Length> e)
      {
         if (e.BeamType != this.BeamType)
         {
            return;
         }
         this.UpdateBeamSpecificProperties(this.BeamType);
      }

      private void Microscope_HfwLimitsChanged(object sender, LimitsChangeEventArgs<Rendario.Common.Quantities.Length> e)
      {
         if (e.BeamType != this.BeamType)
         {
            return;
         }
         this.UpdateBeamSpecificProperties(this.BeamType);
      }

      private void Microscope_DwellTimeLimitsChanged(object sender, LimitsChangeEventArgs<Rendario.Common.Quantities.Time> e)
      {
         if (e.BeamType != this.BeamType)
         {
            return;
         }
         this.UpdateBeamSpecificProperties(this.BeamType);
      }

      private void Microscope_LineIntegrationLimitsChanged(object sender, LimitsChangeEventArgs<int> e)
      {
         if (e.BeamType != this.BeamType)
         {
            return;
         }
         this.UpdateBeamSpecificProperties(this.BeamType);
      }

      private void Microscope_ScanInterlacingLimitsChanged(object sender, LimitsChangeEventArgs<int> e)
      {
         if (e.BeamType != this.BeamType)
         {
            return;
         }
         this.UpdateBeamSpecificProperties(this.BeamType);
      }



      #endregion
      /// <summary>
      /// Gets the PluginGuid for this descriptor.
      /// </summary>
      public Guid PluginGuid
      {
         // Every instance returns the same GUID, taken from PluginGuidHolder.
         get { return PluginGuidHolder.Guid; }
      }


   }
}
