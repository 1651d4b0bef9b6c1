using Rendario.Applications.Perseus.Base.Types;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// A focus stack: the planes between the top and the bottom focal plane, or a depth around the focus.
    /// </summary>
    public class FocusStackingData
    {
        public bool IsFocusStackEnabled { get; set; }

        public bool IsFocusStrategyOrAutoFocusSelected { get; set; }

        public int NumberOfPlanes { get; set; } = 1;

        public Length TopFocusPlane { get; set; } = Length.Empty;

        public Length BottomFocusPlane { get; set; } = Length.Empty;

        public Length TotalStackDepth { get; set; } = Length.Empty;
    }
}
