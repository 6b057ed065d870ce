/*
 * Lets GameEntityGUID take part in string-based conversion in both directions, through the
 * standard TypeConverter entry points. Any other source or target type, and any value that is not
 * a string or a GameEntityGUID, falls back to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

/// <summary>
/// Converts a GameEntityGUID to and from its text (the id as a number), as its own
/// ConvertToString and ConvertFromString do.
/// </summary>
public class GameEntityGuidTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        string text = value as string;
        if (text != null)
        {
            // default(GameEntityGUID) serves only to call ConvertFromString; neither the culture
            // nor the context is used.
            return default(GameEntityGUID).ConvertFromString(text);
        }

        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        // Only a boxed GameEntityGUID is handled here; a null or any other value goes to the base
        // converter.
        if (destinationType == typeof(string) && value is GameEntityGUID)
        {
            return ((GameEntityGUID)value).ConvertToString();
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
