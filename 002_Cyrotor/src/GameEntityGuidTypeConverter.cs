using System;
using System.ComponentModel;
using System.Globalization;

/// <summary>
/// Adds conversion to and from ulong and string (the id as a decimal number); all other types go
/// to the base TypeConverter.
/// </summary>
public class GameEntityGuidTypeConverter : TypeConverter
{
    public GameEntityGuidTypeConverter()
    {
    }

    #region TypeConverter overrides

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(ulong) || sourceType == typeof(string))
        {
            return true;
        }
        return base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is ulong)
        {
            return (GameEntityGUID)(ulong)value;
        }
        if (value is string)
        {
            return (GameEntityGUID)ulong.Parse((string)value, CultureInfo.InvariantCulture);
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        if (destinationType == typeof(ulong) || destinationType == typeof(string))
        {
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        if (value is GameEntityGUID)
        {
            if (destinationType == typeof(ulong))
            {
                return (ulong)(GameEntityGUID)value;
            }
            if (destinationType == typeof(string))
            {
                return ((ulong)(GameEntityGUID)value).ToString(CultureInfo.InvariantCulture);
            }
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

    #endregion
}
