using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Helpers of the GUI engine: the definition (interface scale) settings, the colour tags of the
/// labels ("#RRGGBB#", "#REVERT#"), text truncation and small conversions.
/// </summary>
public static class AgeUtils
{
    public enum DefinitionMode
    {
        Adaptive,
        Sd,
        Hd,
        Custom,
    }

    /// <summary>
    /// Orders screens by their sorting order, lowest first.
    /// </summary>
    public class ScreenSortingOrderComparer : IComparer<IAgeScreen>
    {
        public int Compare(IAgeScreen a, IAgeScreen b)
        {
            return a.SortingOrder.CompareTo(b.SortingOrder);
        }
    }

    public const float ColorSwitchStandardDuration = 0.15f;

    public const float ScaleSwitchStandardDuration = 0.15f;

    /// <summary>
    /// The height the interface is drawn for at scale 1.
    /// </summary>
    public const float ReferenceScreenHeight = 1080f;

    public const string ColorRevertTag = "#REVERT#";

    /// <summary>
    /// The characters that open a special character tag in a label text.
    /// </summary>
    public static readonly char[] SpecialChars = new char[] { '[' };

    public static bool HighDefinition;

    public static DefinitionMode CurrentDefinitionMode = DefinitionMode.Adaptive;

    public static float CustomDefinitionFactor = 1f;

    /// <summary>
    /// The scale the interface is drawn at: 1 out of high definition, else the mode's factor.
    /// </summary>
    public static float CurrentUpscaleFactor()
    {
        if (!HighDefinition)
        {
            return 1f;
        }
        switch (CurrentDefinitionMode)
        {
            case DefinitionMode.Sd:
                return 1f;
            case DefinitionMode.Hd:
                return 2f;
            case DefinitionMode.Custom:
                return CustomDefinitionFactor;
            default:
                return ComputeOptimalScale();
        }
    }

    /// <summary>
    /// The screen height over the reference height, never below 1.
    /// </summary>
    public static float ComputeOptimalScale()
    {
        return Mathf.Max(1f, Screen.height / ReferenceScreenHeight);
    }

    /// <summary>
    /// Half a texel of a texture of the given size, in texture coordinates.
    /// </summary>
    public static float ComputeTexelOffset(int textureSize)
    {
        return textureSize > 0 ? 0.5f / textureSize : 0f;
    }

    public static Vector2 GetAnchorPositionInRect(Rect rect, AgePivotMode anchor)
    {
        switch (anchor)
        {
            case AgePivotMode.TopLeft: return new Vector2(rect.xMin, rect.yMin);
            case AgePivotMode.TopCenter: return new Vector2(rect.center.x, rect.yMin);
            case AgePivotMode.TopRight: return new Vector2(rect.xMax, rect.yMin);
            case AgePivotMode.CenterLeft: return new Vector2(rect.xMin, rect.center.y);
            case AgePivotMode.CenterRight: return new Vector2(rect.xMax, rect.center.y);
            case AgePivotMode.BottomLeft: return new Vector2(rect.xMin, rect.yMax);
            case AgePivotMode.BottomCenter: return new Vector2(rect.center.x, rect.yMax);
            case AgePivotMode.BottomRight: return new Vector2(rect.xMax, rect.yMax);
            default: return rect.center;
        }
    }

    #region Colour tags
    public static string ColorToHexaKey(Color color)
    {
        Color32 c = color;
        return string.Format("#{0:X2}{1:X2}{2:X2}#", c.r, c.g, c.b);
    }

    public static bool IsColorFormatRevert(StringBuilder colorFormat)
    {
        return colorFormat.ToString() == ColorRevertTag;
    }

    public static bool IsColorFormatRevert(string colorFormat)
    {
        return colorFormat == ColorRevertTag;
    }

    public static bool HexaKeyToColor(StringBuilder colorFormat, out Color color)
    {
        return HexaKeyToColor(colorFormat.ToString(), out color);
    }

    public static bool HexaKeyToColor(string colorFormat, out Color color)
    {
        color = Color.white;
        int rgb;
        if (colorFormat == null || colorFormat.Length != 8 || colorFormat[0] != '#' || colorFormat[7] != '#'
            || !int.TryParse(colorFormat.Substring(1, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
        {
            return false;
        }
        color = new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
        return true;
    }

    /// <summary>
    /// The line without its colour tags, as it is measured and drawn.
    /// </summary>
    public static void CleanLine(string line, ref StringBuilder cleanLine)
    {
        cleanLine.Length = 0;
        if (line == null)
        {
            return;
        }
        for (int i = 0; i < line.Length; ++i)
        {
            if (line[i] == '#' && i + 7 < line.Length && line[i + 7] == '#')
            {
                i += 7;
                continue;
            }
            cleanLine.Append(line[i]);
        }
    }
    #endregion

    #region Text
    public static string ToRoman(int number)
    {
        if (number <= 0)
        {
            return number.ToString();
        }
        int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
        StringBuilder result = new StringBuilder();
        for (int i = 0; i < values.Length; ++i)
        {
            while (number >= values[i])
            {
                number -= values[i];
                result.Append(numerals[i]);
            }
        }
        return result.ToString();
    }

    /// <summary>
    /// The text cut to the label's width, ending with three ellipsis characters when cut.
    /// </summary>
    public static void TruncateString(string text, AgePrimitiveLabel label, out string result, char ellipsis = '.')
    {
        TruncateStringWithSuffix(text, string.Empty, label, label.AgeTransform.Width, out result, ellipsis, label.ForceCaps);
    }

    public static void TruncateStringWithSuffix(string text, string suffix, AgePrimitiveLabel label, out string result, params char[] ellipsis)
    {
        TruncateStringWithSuffix(text, suffix, label, label.AgeTransform.Width, out result, ellipsis.Length > 0 ? ellipsis[0] : '.', label.ForceCaps);
    }

    /// <summary>
    /// The text and the suffix when they fit in width; else the text is cut, the ellipsis put in,
    /// and the suffix kept whole.
    /// </summary>
    public static void TruncateStringWithSuffix(string text, string suffix, AgePrimitiveLabel label, float width, out string result, char ellipsis, bool forceCaps)
    {
        text = text ?? string.Empty;
        suffix = suffix ?? string.Empty;
        result = text + suffix;
        if (label == null || label.Font == null || label.Font.ComputeTextWidth(result, label.UsedSize, forceCaps, true) <= width)
        {
            return;
        }
        string dots = new string(ellipsis, 3);
        for (int length = text.Length - 1; length >= 0; --length)
        {
            result = text.Substring(0, length) + dots + suffix;
            if (label.Font.ComputeTextWidth(result, label.UsedSize, forceCaps, true) <= width)
            {
                return;
            }
        }
    }
    #endregion
}
