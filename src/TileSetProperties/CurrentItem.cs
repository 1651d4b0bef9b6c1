/*
 * Holds a beam current value together with a display string that the constructor formats once,
 * using the beam current unit and format; neither can be changed afterwards.
 */
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
    public class CurrentItem
    {
        public double Value { get; private set; }
        public string ValueString { get; private set; }

        public CurrentItem(double currentValue)
        {
            Value = currentValue;
            ValueString = Formatter.ValueToString(currentValue, Formats.BeamCurrentUnit, Formats.BeamCurrentFormat);
        }
    }
}
