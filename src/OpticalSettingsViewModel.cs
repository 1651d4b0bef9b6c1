/*
 * Shows one energy level's optical settings and the outcome of its automatic alignment functions
 * as text, status pairs and a thumbnail image. Each displayed property reads the level's optics
 * object and turns it into a formatted value. The status part comes from CombineResults, which
 * picks the worst entry in the level's alignment-result dictionary, and AfIsOk, which turns that
 * into a short label. The constructor subscribes to the optics object's PropertyChanged so any
 * optics change re-raises every bound property, and OnDispose removes that handler. The result
 * image is loaded from the tileset's after-alignment test folder and reused while the file's size
 * and write time stay the same.
 */
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class OpticalSettingsViewModel : DisposableBinadbleBase
    {

        /// <summary>
        /// Placeholder text shown when a single value is absent, e.g. when the optics object or the
        /// specific value is null.
        /// </summary>
        public string NoValue
        {
            get
            {
                return "-";
            }
        }


        /// <summary>
        /// Placeholder for two-part X/Y values; it returns the same text as NoValue.
        /// </summary>
        public string NoValues
        {
            get
            {
                return "-";
            }
        }

        /// <summary>
        /// Status pair used whenever no usable alignment result exists; AfIsOk also returns it for
        /// the unknown case.
        /// </summary>
        public KeyValuePair<AutofunctionResult, string> NoResult
        {
            get
            {
                return new KeyValuePair<AutofunctionResult, string>(AutofunctionResult.ResultStatusUnknown , "N/A");
            }
        }

        /// <summary>
        /// Returned worst result
        /// </summary>
        /// <param name="info">AF for check</param>
        /// <returns>
        /// Error > Warning > Update > Unknown (or no result) > Manual > OK
        /// </returns>
        private AutofunctionResult CombineResults(params AutoFunctionInfo[] info)
        {
            // Only functions that have an entry in SemMeaAligningResults are collected; functions
            // with no entry are skipped, not counted as unknown. For example, one function at OK
            // plus one with no entry gives a list holding only OK, so the result is OK.
            var results = new List<AutofunctionResult>();
            foreach (var i in info)
            {
                AutofunctionResult res;
                if (SemMeaAligningResults.TryGetValue(i, out res))
                {
                    results.Add(res);
                }
            }
            //return any errors (also for partialy manual)
            if (results.Any(x => x == AutofunctionResult.ResultStatusError))
            {
                return AutofunctionResult.ResultStatusError;
            }
            // return warning (also for partialy manual)
            if (results.Any(x => x == AutofunctionResult.ResultStatusWarning))
            {
                return AutofunctionResult.ResultStatusWarning;
            }
            // return updated (also for partialy manual)
            if (results.Any(x => x == AutofunctionResult.ResultStatusUpdate))
            {
                return AutofunctionResult.ResultStatusUpdate;
            }
            // no AF result or any unknown result
            if (results.Count == 0 || results.Any(x => x == AutofunctionResult.ResultStatusUnknown))
            {
                return AutofunctionResult.ResultStatusUnknown;
            }
            // return manual (also for partialy manual)
            if (results.Any(x => x == AutofunctionResult.ResultStatusManual))
            {
                return AutofunctionResult.ResultStatusManual;
            }
            // return OK then
            return AutofunctionResult.ResultStatusOk;
        }

        /// <summary>
        /// Combines the given functions with CombineResults and pairs the status with a short
        /// display label; unknown and any unlisted status fall through to NoResult ("N/A").
        /// </summary>
        private KeyValuePair<AutofunctionResult, string> AfIsOk(params AutoFunctionInfo[] info)
        {
            var combinedRes = CombineResults(info);
            switch (combinedRes)
            {
                case AutofunctionResult.ResultStatusError:
                    return new KeyValuePair<AutofunctionResult, string>(AutofunctionResult.ResultStatusError, "X");
                case AutofunctionResult.ResultStatusWarning:
                    return new KeyValuePair<AutofunctionResult, string>(AutofunctionResult.ResultStatusWarning, "?");
                case AutofunctionResult.ResultStatusOk:
                    return new KeyValuePair<AutofunctionResult, string>(AutofunctionResult.ResultStatusOk, "OK");
                case AutofunctionResult.ResultStatusUpdate:
                    return new KeyValuePair<AutofunctionResult, string>(AutofunctionResult.ResultStatusUpdate, "X");
                case AutofunctionResult.ResultStatusManual:
                    return new KeyValuePair<AutofunctionResult, string>(AutofunctionResult.ResultStatusManual, "M");
                case AutofunctionResult.ResultStatusUnknown:
                default:
                    return NoResult;
            }
        }

        /// <summary>
        /// Settings holding ReferenceEnergyIndex, used only by HV to mark the reference level.
        /// </summary>
        readonly ISemMeaSettingsCheckable semMeaSettings;
        ISemMeaEnergyLevel SemMeaEnergyLevel { get; set; }
        /// <summary>
        /// Explicit cast, so a non-null energy level must implement ISemMeaEnergyLevelNoExtDep or
        /// this getter throws; a null energy level yields null through the null-conditional
        /// operator.
        /// </summary>
        ISemMeaEnergyLevelSettingParameters SemMeaEnergyLevelOptics => ((ISemMeaEnergyLevelNoExtDep)SemMeaEnergyLevel)?.SemMeaEnergyLevelOptics;
        /// <summary>
        /// Null when no energy level is set; otherwise the level's own dictionary, read on every
        /// access, so later result changes show up on the next property read.
        /// </summary>
        public Dictionary<AutoFunctionInfo, AutofunctionResult> SemMeaAligningResults => SemMeaEnergyLevel == null
            ? null
            : SemMeaEnergyLevel.SemMeaAligningResults;
        /// <summary>
        /// Position of this level among the settings' energy levels, compared with
        /// ReferenceEnergyIndex.
        /// </summary>
        readonly int energyLevelIndex;
        public string HV
        {
            get
            {
                // Stays empty unless this level is the reference one, so non-reference levels show
                // only the formatted voltage.
                var referenceTag = "";

                if (energyLevelIndex == semMeaSettings.ReferenceEnergyIndex )
                {
                    referenceTag = " (ref.)";
                }
                // Formats the raw high-voltage value with the shared landing-energy unit and
                // format and appends the reference tag.
                return Formatter
                       .ValueToString(SemMeaEnergyLevel.BeamHighVoltage.RawValue, Formats.LandingEnergyUnit, Formats.LandingEnergyFormat)
                       + referenceTag;
            }
        }

        public string BeamCurrent
        {
            get
            {
                // Both the optics object and the current value must be present; either missing
                // gives the "-" placeholder.
                return (SemMeaEnergyLevelOptics == null
                        ||
                        SemMeaEnergyLevel.BeamCurrent == null)
                           ? NoValue
                           : Conversions.FormatCurrent(SemMeaEnergyLevel.BeamCurrent.RawValue);
            }
        }

        /// <summary>
        /// Gain shown with two decimals and a percent sign, e.g. 45.5 becomes "45.50 %"; the status
        /// combines both contrast/brightness functions.
        /// </summary>
        public ValueResultPair Contrast => SemMeaEnergyLevelOptics == null
                                              ||
                                              !SemMeaEnergyLevelOptics.Gain.HasValue
                                               ? new ValueResultPair(NoValue, NoResult)
                                               : new ValueResultPair(string.Format("{0:0.00} %", SemMeaEnergyLevelOptics.Gain.Value),
                                                                     AfIsOk(AutofunctionsHelper.contrastBrightnessInfo, AutofunctionsHelper.finalContrastBrightnessInfo));
        /// <summary>
        /// Uses the same two contrast/brightness functions as Contrast, so both rows always show
        /// the same status.
        /// </summary>
        public ValueResultPair Brightness => SemMeaEnergyLevelOptics == null
                                              ||
                                              !SemMeaEnergyLevelOptics.Offset.HasValue
                                               ? new ValueResultPair(NoValue, NoResult)
                                               : new ValueResultPair(string.Format("{0:0.00} %", SemMeaEnergyLevelOptics.Offset.Value),
                                                                     AfIsOk(AutofunctionsHelper.contrastBrightnessInfo, AutofunctionsHelper.finalContrastBrightnessInfo));
        /// <summary>
        /// The stored distance is multiplied by 1000 for the millimetre label: 0.0085 becomes
        /// "8.500 [mm]". The status is the worst of the four focus-related functions.
        /// </summary>
        public ValueResultPair WD => SemMeaEnergyLevelOptics == null
                                        ||
                                        !SemMeaEnergyLevelOptics.WorkingDistance.HasValue
                                         ? new ValueResultPair(NoValue, NoResult)
                                         : new ValueResultPair(string.Format("{0:0.000} [mm]", SemMeaEnergyLevelOptics.WorkingDistance.Value * 1000),
                                                               AfIsOk(
                                                                      AutofunctionsHelper.focusInfo,
                                                                      AutofunctionsHelper
                                                                      .focusAfterLensAlignmentInfo,
                                                                      AutofunctionsHelper
                                                                      .focusAfterStigmatorInfo,
                                                                      AutofunctionsHelper.finalFocusInfo
                                                                     ));


        /// <summary>
        /// Missing optics or a null tilt gives the two-value placeholder; otherwise X and Y are
        /// shown with three decimals each, separated by " , ".
        /// </summary>
        public ValueResultPair SourceTiltXY => SemMeaEnergyLevelOptics == null
                                                  ||
                                                  SemMeaEnergyLevelOptics.SourceTilt == null
                                                   ? new ValueResultPair(NoValues, NoResult)
                                                   : new ValueResultPair(string.Format("{0:0.000} , {1:0.000}",
                                                                                       SemMeaEnergyLevelOptics.SourceTilt.X,
                                                                                       SemMeaEnergyLevelOptics.SourceTilt.Y),
                                                                         AfIsOk(AutofunctionsHelper.sourceTiltInfo));
        
        /// <summary>
        /// Same layout as SourceTiltXY, with the status taken from the lens alignment function
        /// alone.
        /// </summary>
        public ValueResultPair LensAlign => SemMeaEnergyLevelOptics == null
                                                  ||
                                                  SemMeaEnergyLevelOptics.LensAlignment == null
                                                   ? new ValueResultPair(NoValues, NoResult)
                                                   : new ValueResultPair(string.Format("{0:0.000} , {1:0.000}",
                                                                                       SemMeaEnergyLevelOptics.LensAlignment.X,
                                                                                       SemMeaEnergyLevelOptics.LensAlignment.Y),
                                                                         AfIsOk(AutofunctionsHelper.lensAlignmentInfo));

        /// <summary>
        /// The X and Y centering rows both take their status from the single stigmator-centering
        /// function.
        /// </summary>
        public ValueResultPair StigmatorCenteringX => SemMeaEnergyLevelOptics == null
                                                      ||
                                                      SemMeaEnergyLevelOptics.StigmatorCenteringX == null
                                                       ? new ValueResultPair(NoValues, NoResult)
                                                       : new ValueResultPair(string.Format("{0:0.000} , {1:0.000}",
                                                                                           SemMeaEnergyLevelOptics.StigmatorCenteringX.X,
                                                                                           SemMeaEnergyLevelOptics.StigmatorCenteringX.Y),
                                                                             AfIsOk(AutofunctionsHelper.stigmatorCenteringInfo));

        
        public ValueResultPair StigmatorCenteringY => SemMeaEnergyLevelOptics == null
                                                      ||
                                                      SemMeaEnergyLevelOptics.StigmatorCenteringY == null
                                                       ? new ValueResultPair(NoValues, NoResult)
                                                       : new ValueResultPair(string.Format("{0:0.000} , {1:0.000}",
                                                                                           SemMeaEnergyLevelOptics.StigmatorCenteringY.X,
                                                                                           SemMeaEnergyLevelOptics.StigmatorCenteringY.Y),
                                                                             AfIsOk(AutofunctionsHelper.stigmatorCenteringInfo));
        
        /// <summary>
        /// Stigmator X/Y values with three decimals, status from the stigmator function only.
        /// </summary>
        public ValueResultPair StigmatorXY => SemMeaEnergyLevelOptics == null
                                              ||
                                              SemMeaEnergyLevelOptics.Stigmator == null
                                               ? new ValueResultPair(NoValues, NoResult)
                                               : new ValueResultPair(string.Format("{0:0.000} , {1:0.000}",
                                                                                   SemMeaEnergyLevelOptics.Stigmator.X,
                                                                                   SemMeaEnergyLevelOptics.Stigmator.Y),
                                                                     AfIsOk(AutofunctionsHelper.stigmatorInfo));

        /// <summary>
        /// Each coordinate is multiplied by 1e6 for the micrometre label: an X of 2.5e-6 becomes
        /// "2.500"; the status is the worst of the rough, fine and general position alignment
        /// functions.
        /// </summary>
        public ValueResultPair PositionShift => SemMeaEnergyLevelOptics == null
                                                ||
                                                SemMeaEnergyLevelOptics.PositionShift == null
                                                 ? new ValueResultPair(NoValues, NoResult)
                                                 : new ValueResultPair(string.Format("{0:0.000} , {1:0.000} [um]",
                                                                                     SemMeaEnergyLevelOptics.PositionShift.X * 1e6,
                                                                                     SemMeaEnergyLevelOptics.PositionShift.Y * 1e6),
                                                                       AfIsOk(AutofunctionsHelper.roughPositionAlignmentInfo,
                                                                              AutofunctionsHelper.finePositionAlignmentInfo,
                                                                              AutofunctionsHelper.positionAlignmentInfo));

        public ImageSource ResultImage
        {
            get
            {
                // The high voltage is rounded to the nearest integer and used as the energy that
                // selects the image file name.
                return OpenFinalTestImage((int)Math.Round(SemMeaEnergyLevel.BeamHighVoltage.RawValue));
            }
        }


        /// <summary>
        /// The five flags below test the level's whole result dictionary, not the functions behind
        /// any single row.
        /// </summary>
        public bool IsAligningUnknown => SemMeaAligningResults.Count == 0;

        /// <summary>
        /// Any() is needed because All() is true on an empty dictionary; without it a level with no
        /// results would count as successful.
        /// </summary>
        public bool IsAligningSuccessful => SemMeaAligningResults.Any() && SemMeaAligningResults.All(x => x.Value == AutofunctionResult.ResultStatusOk);

        public bool IsAligningWarning => SemMeaAligningResults.Any(x => x.Value == AutofunctionResult.ResultStatusWarning);

        public bool IsAligningError => SemMeaAligningResults.Any(x => x.Value == AutofunctionResult.ResultStatusError);

        public bool IsAlignedManually => SemMeaAligningResults.Any(x => x.Value == AutofunctionResult.ResultStatusManual);

        public ImageSource OpenFinalTestImage(int Energy)
        {
            
            // Both the folder and the file name must resolve; if either is null no image is shown.
            var directory = GetDirectoryForTestAfterAligning();
            var fileName = DataStorageSettings.GetAligningFinalImageFilename(Energy, ".jpg");

            if (directory == null || fileName == null)
            {
                return null;
            }

            var imgPath = Path.Combine(directory, fileName);

            // A missing file gives null, which leaves the image empty without an error.
            if (File.Exists(imgPath))
            {
                // One-entry cache: if the file's length and last write time match the FileInfo
                // kept from the previous load, the earlier bitmap is returned without decoding
                // again.
                if (lastResultFile != null && lastResultBitmap != null)
                {
                    var currentFile = new FileInfo(imgPath);
                    if (currentFile.Length == lastResultFile.Length && currentFile.LastWriteTime == lastResultFile.LastWriteTime)
                    {
                        return lastResultBitmap;
                    }
                }

                //since we are using consestent pixel width for downscaling we don't have to cache images. This bypasses bug with .net cache loading wrong sized image
                // https://stackoverflow.com/questions/7665119/bitmapimage-keeping-a-stale-cached-image
                var decodePixelWidth = 256; // downscale image to have small thumbnail (Performance)
                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                // Decoding at a fixed width keeps memory small; the height follows the image's
                // aspect ratio.
                bitmap.DecodePixelWidth = decodePixelWidth;
                bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.None;
                bitmap.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                // needed to prevent uri caching (data changes between runs) and added already existing image to cache (only ones loaded before are in cache)
                bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                // Skips any already-decoded copy of the same URI, so a file rewritten between runs
                // is read fresh.
                bitmap.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                bitmap.UriSource = new Uri(imgPath);
                bitmap.EndInit();

                // Cache entries are replaced only after a successful EndInit, so a failed decode
                // keeps the previous pair.
                lastResultFile = new FileInfo(imgPath);
                lastResultBitmap = bitmap;

                return bitmap;

            }

            return null;

        }

        /// <summary>
        /// File details from the last decoded image, compared with the file on disk on the next
        /// call.
        /// </summary>
        FileInfo lastResultFile;
        /// <summary>
        /// Bitmap returned from the cache when the file on disk matches lastResultFile.
        /// </summary>
        BitmapImage lastResultBitmap;

        /// <summary>
        /// Resolves the after-alignment test subfolder of the tile layer's tileset; returns null
        /// when no storage settings were provided.
        /// </summary>
        string GetDirectoryForTestAfterAligning()
        {
            if (dataStorage == null)
            {
                return null;
            }

            return dataStorage.GetTilesetSubDirPath(tileLayer, TilesetSubDirs.AligningTestsAfterAligning, VsVersion.VS2to224);
        }

        /// <summary>
        /// Tile layer whose tileset folder holds the after-alignment test images.
        /// </summary>
        readonly ITileLayer tileLayer;
        
        /// <summary>
        /// May be null; then no result image can be located.
        /// </summary>
        readonly DataStorageSettings dataStorage;

        public OpticalSettingsViewModel(ISemMeaSettingsCheckable semMeaSettings, ISemMeaEnergyLevel semMeaEnergyLevel, int energyLevelIndex, ITileLayer tileLayer, DataStorageSettings dataStorage)
        {
            this.semMeaSettings = semMeaSettings;
            SemMeaEnergyLevel = semMeaEnergyLevel;
            this.energyLevelIndex = energyLevelIndex;
            this.tileLayer = tileLayer;
            this.dataStorage = dataStorage;
            // Reads the optics through the casting property, so the subscription uses the same
            // object OnDispose later reads; with no optics nothing is subscribed and the values
            // never refresh on their own.
            var notification = SemMeaEnergyLevelOptics;
            if (notification != null)
            {
                notification.PropertyChanged += SemMeaEnergyLevelOptics_PropertyChanged;
            }
        }
        /// <summary>
        /// Any property change on the optics object refreshes every displayed value, regardless of
        /// which property changed.
        /// </summary>
        void SemMeaEnergyLevelOptics_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshAllOpticsParameters();
        }

        /// <summary>
        /// Raises change notifications so bindings read the computed properties again; ResultImage
        /// is included so a rewritten image file is picked up, with the cache avoiding a reload
        /// when it is unchanged.
        /// </summary>
        public void RefreshAllOpticsParameters()
        {
            OnPropertyChanged(nameof(Contrast));
            OnPropertyChanged(nameof(BeamCurrent));
            OnPropertyChanged(nameof(Brightness));
            OnPropertyChanged(nameof(WD));
            OnPropertyChanged(nameof(SourceTiltXY));
            OnPropertyChanged(nameof(LensAlign));
            OnPropertyChanged(nameof(StigmatorCenteringX));
            OnPropertyChanged(nameof(StigmatorCenteringY));
            OnPropertyChanged(nameof(StigmatorXY));
            OnPropertyChanged(nameof(PositionShift));
            OnPropertyChanged(nameof(ResultImage));
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // Reads the optics again through SemMeaEnergyLevel; if the level now exposes a
                // different optics object, the handler added in the constructor stays attached to
                // the old one.
                var notification = SemMeaEnergyLevelOptics;
                if (notification != null)
                {
                    notification.PropertyChanged -= SemMeaEnergyLevelOptics_PropertyChanged;
                }
            }
            // The base disposal runs after the handler is removed, whether or not managed disposal
            // was requested.
            base.OnDispose(disposing);
        }

    }
}
