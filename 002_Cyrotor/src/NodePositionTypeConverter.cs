/*
 * Lets TypeDescriptor-based code convert between int and NodePosition and defers every other type
 * to the base TypeConverter. NodePosition is bound to it through its TypeConverter attribute.
 */
using System;
using System.ComponentModel;
using System.Globalization;

public class NodePositionTypeConverter : TypeConverter
{
    public NodePositionTypeConverter()
    {
    }

    #region TypeConverter overrides

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(int))
        {
            return true;
        }
        return (base.CanConvertFrom(context, sourceType));
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is int)
        {
            // Goes through NodePosition's implicit int conversion, so ints outside the short range
            // wrap the same way the int constructor does.
            return ((NodePosition)(int)value);
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        if (destinationType == typeof(int))
        {
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        // Both the target type and the value's type are checked; any other pairing falls to the
        // base class.
        if ((destinationType == typeof(int)) && (value is NodePosition))
        {
            // Returns the short index widened to int.
            return (int)((NodePosition)value);
        }
        return (base.ConvertTo(context, culture, value, destinationType));
    }

    #endregion
}
