/*
 * Static catalogue of autofunction display names, each paired with the AutoFunctionType it
 * adjusts. Several entries share a type and differ only by name; for example, seven adjust
 * WorkingDistance and three PositionAlignment. All lists the 18 entries in a fixed order.
 * availableSbfiAFs keeps the entries of All whose name does not end in "(Maps)": it drops the 5
 * such entries and keeps 13. Renaming an entry can therefore move it into or out of that list.
 */
using System.Collections.Generic;
using System.Linq;
using AutoFunctionLibrarySem.Interfaces.Types;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The autofunctions that a tile set may run, in the order that they run.
    /// </summary>
    public static class AutofunctionsHelper
    {
        /// <summary>
        /// Each entry is created once as a readonly instance, so the same object appears in All and
        /// in availableSbfiAFs.
        /// </summary>
        public static readonly AutoFunctionInfo sourceTiltInfo = new AutoFunctionInfo("Source Tilt", AutoFunctionType.SourceTilt);

        public static readonly AutoFunctionInfo sourceTiltMapsInfo = new AutoFunctionInfo("Source Tilt (Maps)", AutoFunctionType.SourceTilt);

        public static readonly AutoFunctionInfo contrastBrightnessInfo = new AutoFunctionInfo("Contrast and Brightness", AutoFunctionType.ContrastBrightness);

        public static readonly AutoFunctionInfo focusInfo = new AutoFunctionInfo("Focus", AutoFunctionType.WorkingDistance);

        public static readonly AutoFunctionInfo focusMapsInfo = new AutoFunctionInfo("Focus (Maps)", AutoFunctionType.WorkingDistance);

        public static readonly AutoFunctionInfo lensAlignmentInfo = new AutoFunctionInfo("Lens Alignment", AutoFunctionType.LensAlignment);

        public static readonly AutoFunctionInfo focusAfterLensAlignmentInfo = new AutoFunctionInfo("Focus after Lens Alignment", AutoFunctionType.WorkingDistance);

        public static readonly AutoFunctionInfo focusAfterLensAlignmentMapsInfo = new AutoFunctionInfo("Focus after Lens Alignment (Maps)", AutoFunctionType.WorkingDistance);

        public static readonly AutoFunctionInfo stigmatorCenteringInfo = new AutoFunctionInfo("Stigmator Centering", AutoFunctionType.StigmatorCentering);

        public static readonly AutoFunctionInfo stigmatorCenteringMapsInfo = new AutoFunctionInfo("Stigmator Centering (Maps)", AutoFunctionType.StigmatorCentering);

        public static readonly AutoFunctionInfo stigmatorInfo = new AutoFunctionInfo("Stigmator", AutoFunctionType.Stigmator);

        public static readonly AutoFunctionInfo focusAfterStigmatorInfo = new AutoFunctionInfo("Focus after Stigmator", AutoFunctionType.WorkingDistance);

        public static readonly AutoFunctionInfo roughPositionAlignmentInfo = new AutoFunctionInfo("Rough Position Alignment", AutoFunctionType.PositionAlignment);

        public static readonly AutoFunctionInfo finalContrastBrightnessInfo = new AutoFunctionInfo("Final Contrast and Brightness", AutoFunctionType.ContrastBrightness);

        public static readonly AutoFunctionInfo finalFocusInfo = new AutoFunctionInfo("Final Focus", AutoFunctionType.WorkingDistance);

        public static readonly AutoFunctionInfo finalFocusMapsInfo = new AutoFunctionInfo("Final Focus (Maps)", AutoFunctionType.WorkingDistance);

        public static readonly AutoFunctionInfo finePositionAlignmentInfo = new AutoFunctionInfo("Fine Position Alignment", AutoFunctionType.PositionAlignment);

        public static readonly AutoFunctionInfo positionAlignmentInfo = new AutoFunctionInfo("Position Alignment", AutoFunctionType.PositionAlignment);

        /// <summary>
        /// Static initializers run in text order, so these fields are set before All reads them,
        /// and All is set before availableSbfiAFs filters it; moving All above the fields would
        /// fill it with nulls. availableSbfiAFs calls ToList once, when the type is initialized. A
        /// new autofunction needs both a field and a place in this array.
        /// </summary>
        public static IReadOnlyList<AutoFunctionInfo> All { get; } = new[]
        {
            sourceTiltInfo, sourceTiltMapsInfo, contrastBrightnessInfo, focusInfo, focusMapsInfo, lensAlignmentInfo, focusAfterLensAlignmentInfo, focusAfterLensAlignmentMapsInfo, stigmatorCenteringInfo, stigmatorCenteringMapsInfo, stigmatorInfo, focusAfterStigmatorInfo, roughPositionAlignmentInfo, finalContrastBrightnessInfo, finalFocusInfo, finalFocusMapsInfo, finePositionAlignmentInfo, positionAlignmentInfo,
        };

        /// <summary>The autofunctions that aligning an energy level runs: all but the tile set's own (Maps) ones.</summary>
        public static IEnumerable<AutoFunctionInfo> availableSbfiAFs { get; } = All.Where(info => !info.DisplayName.EndsWith("(Maps)")).ToList();
    }
}
