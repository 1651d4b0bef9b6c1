/*
 * Lets a property grid show a size-like type T as text and parse it back; subclasses only map
 * between T and a width and height through Create and Size. Both directions use the invariant
 * culture, so the decimal separator is a dot whatever the user's locale.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Shows a width and height as "W x H" and reads them back from it.
    /// </summary>
    public abstract class SizeConverter<T> : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // Spaces around the x are fine because NumberStyles.Float allows leading and
                // trailing white space: "1024 x 768" gives 1024 and 768, while "1x2x3" splits into
                // three parts and is rejected.
                var parts = text.Split('x', 'X');
                if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var width)
                    || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var height))
                {
                    throw new FormatException("Give the size as width x height.");
                }
                return Create(width, height);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T size)
            {
                var (width, height) = Size(size);
                return string.Format(CultureInfo.InvariantCulture, "{0} x {1}", width, height);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        protected abstract T Create(double width, double height);

        protected abstract (double Width, double Height) Size(T value);
    }
}
