/*
 * Sums up reduced area settings as "Used" or "Not used" in a property grid's text cell.
 * ExpandableObjectConverter still lets the row open onto the settings' own properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using AutoFunctionLibrarySem.Interfaces.Structures;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>Shows whether the reduced area is used, with its location under it.</summary>
    public class ReducedAreaSettingsConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is IReducedAreaSettings settings)
            {
                return settings.IsUsed ? "Used" : "Not used";
            }
            // Any other value or target type goes to the base conversion.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
