/*
 * Static helpers that interface code calls for colors, rich-text markup, localization, cost and
 * failure text, service lookups, textures, sounds, save and load gating, and diagnostics. Most
 * members fetch a service or database on each call and then format or forward the result. Cost
 * text resolves amounts through DepartmentOfTheTreasury and colors unaffordable instant costs with
 * the UnaffordableCost GuiElement color. Markup uses eight-character '#RRGGBB#' openers closed by
 * '#REVERT#', and DecolorizeText removes them. Because of this define, this file's own calls to
 * the Conditional logging and profiling methods are kept; other files keep theirs only if they
 * define it or UNITY_EDITOR.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Static so any GUI script can reach it without an instance. Its mutable state is the shared
/// merge-cost dictionary, the profiling stopwatch table, the public marker strings and the
/// ChromaColors fields.
/// </summary>
public static class Gui
{
    /// <summary>
    /// Passed to Diagnostics with every message this class logs, so GUI output carries the Gui
    /// flag.
    /// </summary>
    private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.Gui;

    /// <summary>
    /// This is an iterator, so no service or database lookup happens until the caller starts
    /// enumerating. It yields nothing when the options service or the selected palette is missing.
    /// Otherwise it yields the palette colors in their stored order.
    /// </summary>
    public static IEnumerable<Color> GetVisibleEmpireColors()
    {
        IDatabase<Palette> palettes = Databases.GetDatabase<Palette>(true);
        IGuiOptionsService guiOptionsService = Services.GetService<IGuiOptionsService>();

        if (guiOptionsService != null)
        {
            Palette palette = palettes.GetValue(guiOptionsService.EmpireColorPalette);
            if(palette != null)
            {
                for (int i = 0; i < palette.Colors.Length; i++)
                {
                    // A color is shown unless its tag list exists and contains "Hidden". A null
                    // tag list therefore counts as visible.
                    if (palette.Colors[i].Tags == null || !palette.Colors[i].Tags.Contains("Hidden"))
                    {
                        yield return palette.Colors[i].ToColor();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Does the same palette walk and Hidden filtering as GetVisibleEmpireColors, but reads from
    /// the PaletteChroma database and yields Colore colors for the keyboard-lighting code.
    /// </summary>
    public static IEnumerable<Corale.Colore.Core.Color> GetVisibleEmpireChromaColors()
    {
        IDatabase<PaletteChroma> palettes = Databases.GetDatabase<PaletteChroma>(true);
        IGuiOptionsService guiOptionsService = Services.GetService<IGuiOptionsService>();

        if (guiOptionsService != null)
        {
            Palette palette = palettes.GetValue(guiOptionsService.EmpireColorPalette);
            if (palette != null)
            {
                for (int i = 0; i < palette.Colors.Length; i++)
                {
                    XmlColorReference value = palette.Colors[i];
                    if (value.Tags == null || !value.Tags.Contains("Hidden"))
                    {
                        // Only the red, green and blue components of the referenced color are
                        // copied. No alpha is carried over.
                        yield return new Corale.Colore.Core.Color(value.Color.Red, value.Color.Green, value.Color.Blue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first color in the player's selected empire palette whose Name equals the
    /// argument. The comparison is exact and case-sensitive.
    /// </summary>
    public static Color GetPaletteColor(string name)
    {

        IDatabase<Palette> palettes = Databases.GetDatabase<Palette>();

        IGuiOptionsService guiOptionsService = Services.GetService<IGuiOptionsService>();

        if (guiOptionsService != null)
        {
            Palette palette = palettes.GetValue(guiOptionsService.EmpireColorPalette);
            if (palette != null)
            {
                for (int i = 0; i < palette.Colors.Length; i++)
                {
                    if (palette.Colors[i].Name == name)
                        return (palette.Colors[i].ToColor());
                }
            }
        }
        // Reached when the options service or palette is missing or no name matches. In each case
        // it logs a warning and falls back to white, so callers always get a usable color.
        LogWarning("Couldn\'t find the color {0} in the palette.", new object[] { name });
        return Color.white;
    }

    public static Color GetColor(StaticString extendedGuiElementName, bool silent = false)
    {
        return Cyrotor.Unity.Gui.Gui.GetColor(extendedGuiElementName, silent);
    }

    /// <summary>
    /// Interpolates from the strong color to the weak color by position / (size - 1). Example:
    /// position 1 in a gradient of size 3 gives t = 1 / 2 = 0.5, halfway between the two colors.
    /// Position 0 gives the strong color and position size - 1 gives the weak one.
    /// </summary>
    public static Color GetColorGradient(int positionInGradient, int gradientSize, StaticString strongColorName, StaticString weakColorName)
    {
        // A one-element gradient would divide by zero, so it returns the strong color directly.
        if (gradientSize == 1)
            return GetColor(strongColorName, false);
        else
            return Color.Lerp(GetColor(strongColorName, false), GetColor(weakColorName, false), (float)positionInGradient / (gradientSize - 1));
    }

    public static Color ChangeAlpha(Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    /// <summary>
    /// Maps each 0 to 255 channel into Unity's 0 to 1 range. Example: (255, 128, 0, 255) becomes
    /// (1, 0.502, 0, 1).
    /// </summary>
    public static Color ColorFrom255Based(int r, int g, int b, int a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// Wraps the text in the game's own markup: an eight-character '#RRGGBB#' opener, the text,
    /// then '#REVERT#'. Example: color (1, 0.5, 0, 1) truncates 127.5 to 127 and yields
    /// '#FF7F00#text#REVERT#'. The color's alpha is not written.
    /// </summary>
    public static string ColorizeText(string text, Color color)
    {
        // A fully transparent color counts as 'no color', so the text is returned unmarked.
        if(color.a > 0)
            return string.Format("#{1:X2}{2:X2}{3:X2}#{0}#REVERT#", text, (int) (color.r * 255), (int) (color.g * 255), (int) (color.b * 255));

        return text;
    }

    /// <summary>
    /// colorFormat must already be a complete opener such as '#E3BDAC#'. Only the closing
    /// '#REVERT#' is added here.
    /// </summary>
    public static string ColorizeText(string text, string colorFormat)
    {
        return string.Format("{1}{0}#REVERT#", text, colorFormat);
    }

    public static string HighlightText(string text)
    {
        // Uses the same opener as VariableColorString, so highlighted text matches the variable
        // coloring in failure messages.
        return ColorizeText(text, "#E3BDAC#");
    }

    /// <summary>
    /// Strips every eight-character run that starts and ends with '#', which covers both color
    /// openers and '#REVERT#'. Example: '#E3BDAC#Hi#REVERT#' first loses the opener, leaving
    /// 'Hi#REVERT#'. The next '#' is at index 2, and the character seven places later is '#', so
    /// that run goes too and 'Hi' remains.
    /// </summary>
    public static string DecolorizeText(string text)
    {
        int index = 0;
        while ((index = text.IndexOf('#', index)) != -1)
        {
            // check is one past the run's last character. If fewer than eight characters remain
            // from this '#', no run can fit and the scan stops.
            int check = index + 8;
            if (text.Length < check)
            {
                break;
            }

            if (text[check - 1] == '#')
            {
                // index is not advanced after a removal, because the characters that follow have
                // shifted into the removed run's position and must be scanned from the same spot.
                text = text.Remove(index, 8);
            }
            else
            {
                // A '#' with no closing '#' seven places later is kept as text, and the search
                // resumes just after it.
                index++;
            }
        }
        return text;
    }

    /// <summary>
    /// Finds the TintColor modifier on the named component. It replaces the RGB of its values at
    /// indices 2 through 5 (the default rank and ranks 1 to 3), keeping each value's own alpha.
    /// Values at other indices are untouched, and nothing happens if the modifier is missing.
    /// </summary>
    public static void OverrideTintColorRGB(AgeModifierSet modifierSet, string targetComponentName, float r, float g, float b)
    {
        AgeModifierItem modifierItem;
        if (modifierSet.TryGetModifierItem(targetComponentName, "TintColor", out modifierItem))
        {
            Color colorDefaultRank = (Color)modifierItem.GetValue(2);
            modifierItem.SetValue(2, new Color(r, g, b, colorDefaultRank.a));
            Color colorRank1 = (Color)modifierItem.GetValue(3);
            modifierItem.SetValue(3, new Color(r, g, b, colorRank1.a));
            Color colorRank2 = (Color)modifierItem.GetValue(4);
            modifierItem.SetValue(4, new Color(r, g, b, colorRank2.a));
            Color colorRank3 = (Color)modifierItem.GetValue(5);
            modifierItem.SetValue(5, new Color(r, g, b, colorRank3.a));
        }
    }

    /// <summary>
    /// Single-index version of OverrideTintColorRGB. rank is used directly as the modifier value
    /// index, and the existing alpha at that index is kept.
    /// </summary>
    public static void OverrideTintColorRGBAtRank(AgeModifierSet modifierSet, string targetComponentName, float r, float g, float b, int rank)
    {
        AgeModifierItem modifierItem;
        if (modifierSet.TryGetModifierItem(targetComponentName, "TintColor", out modifierItem))
        {
            Color colorRank = (Color)modifierItem.GetValue(rank);
            modifierItem.SetValue(rank, new Color(r, g, b, colorRank.a));
        }
    }

    /// <summary>
    /// Produces Unity rich-text '&lt;color=#RRGGBB&gt;' markup rather than the game's '#' markup.
    /// It brightens the color by a factor of 1.33 and clamps each channel to 255. Example: a red of
    /// 0.5 becomes 0.665, then 169 (A9).
    /// </summary>
    public static string ColorizeText_UnityGUI(string text, Color color)
    {
        // Multiplying a Unity Color scales alpha as well, but only RGB is written, so the scaled
        // alpha has no effect.
        color *= 1.33f;
        return string.Format("<color=#{1:X2}{2:X2}{3:X2}>{0}</color>", text,
            (int) Mathf.Clamp(color.r*255, 0, 255),
            (int) Mathf.Clamp(color.g*255, 0, 255),
            (int) Mathf.Clamp(color.b*255, 0, 255));
    }

    /// <summary>
    /// With the Conditional attributes, calls to this method, including the evaluation of their
    /// arguments, exist only where the calling code defines ENABLE_DIAGNOSTICS or UNITY_EDITOR. The
    /// other Assert, Log and profiling methods below behave the same way.
    /// </summary>
    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void Assert(bool condition)
    {
        if (!condition)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void Assert(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);

    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void Assert(bool condition, string format, params object[] args)
    {
        if (!condition)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void AssertNotNull<T>(T objectReference)
    {
        if (objectReference == null)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void Log(string msg)
    {
        // Skipping one frame starts the trace at the caller rather than at this method. Passing
        // true asks for file and line data in each frame.
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, msg, stackTrace.GetFrames(), false, null, 0);
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void Log(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        // The message goes through string.Format, so literal braces in format must be doubled, and
        // the placeholders must match args.
        Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void LogError(string message)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, message, stackTrace.GetFrames(), false, null, 0);
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void LogError(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void LogException(Exception exception)
    {
        Diagnostics.LogException(DiagnosticsFlags, exception);
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void LogWarning(string msg)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, msg, stackTrace.GetFrames(), false, null, 0);
    }

    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void LogWarning(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    /// <summary>
    /// Prints only while the GUI service exists and is in debug mode. The "[Debug] " prefix
    /// separates these lines from normal log output.
    /// </summary>
    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void LogDebug(string format, params object[] args)
    {
        IGuiService guiService = Services.GetService<IGuiService>();

        if (guiService != null && guiService.DebugMode)
        {
            StackTrace stackTrace = new StackTrace(1, true);
            Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, "[Debug] " + string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
        }
    }

    /// <summary>
    /// Gated on the same debug mode as LogDebug. StartProfiling and StopProfiling report through
    /// it, so timings are measured even when nothing is printed.
    /// </summary>
    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void LogProfiling(string format, params object[] args)
    {
        IGuiService guiService = Services.GetService<IGuiService>();

        if (guiService != null && guiService.DebugMode)
        {
            StackTrace stackTrace = new StackTrace(1, true);
            Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, "[Profiling] " + string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
        }
    }

    /// <summary>
    /// Registers a stopwatch under identifier. It must be paired with StopProfiling using the same
    /// identifier, because the table keeps the entry until then.
    /// </summary>
    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void StartProfiling(string identifier, bool startNow = true)
    {
        // The Begin line is logged before the duplicate check, so it appears even when the start
        // is refused.
        LogProfiling(identifier + " - Begin", new object[0]);
        if (!stopwatchesByIdentifiers.ContainsKey(identifier))
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatchesByIdentifiers.Add(identifier, stopwatch);
            // With startNow false the stopwatch is stored stopped and measures nothing until
            // ResumeProfiling starts it.
            if (startNow)
            {
                stopwatch.Start();
            }
        }
        else
        {
            // A duplicate identifier leaves the existing stopwatch running with its accumulated
            // time, and no new one is created.
            LogWarning("Trying to start a profiling using an identifier that already exists.");
        }
    }

    /// <summary>
    /// Stops the stopwatch and reports its total elapsed milliseconds, including any earlier paused
    /// and resumed segments.
    /// </summary>
    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void StopProfiling(string identifier)
    {
        Stopwatch stopwatch;
        if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
        {
            stopwatch.Stop();
            LogProfiling(identifier + " - End ({0} ms)", new object[] { stopwatch.ElapsedMilliseconds });

            // Removing the entry frees the identifier, so the same name can be started again
            // later.
            stopwatchesByIdentifiers.Remove(identifier);
        }
        else
        {
            LogWarning("Trying to stop a profiling using an identifier that doesn't exist.");
        }
    }

    /// <summary>
    /// Stopping keeps the elapsed time, so a later ResumeProfiling continues accumulating rather
    /// than restarting from zero.
    /// </summary>
    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void PauseProfiling(string identifier)
    {
        Stopwatch stopwatch;
        if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
        {
            stopwatch.Stop();
        }
        else
        {
            LogWarning("Trying to pause a profiling using an identifier that doesn't exist.");
        }
    }

    /// <summary>
    /// Starting an already-running Stopwatch has no effect, so resuming twice is harmless.
    /// </summary>
    [Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
    public static void ResumeProfiling(string identifier)
    {
        Stopwatch stopwatch;
        if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
        {
            stopwatch.Start();
        }
        else
        {
            LogWarning("Trying to resume a profiling using an identifier that doesn't exist.");
        }
    }

    /// <summary>
    /// Has the event-handler shape (sender, args), so it can be subscribed to coroutine failure
    /// events. It forwards the exception under the Gui flag.
    /// </summary>
    public static void CoroutineExceptionCb(object sender, CoroutineExceptionEventArgs e)
    {
        Diagnostics.LogException(DiagnosticsFlags, e.Exception);
    }

    /// <summary>
    /// Rounds amount to the requested number of decimals, then formats it, optionally abbreviating
    /// large values through the localized %HighFidsiFormat and %VeryHighFidsiFormat patterns.
    /// Example: 1234.56 with Round and 0 decimals becomes 1235. With handleHighAmount it falls into
    /// the 1000 to 9999 band and 1.235 is passed with one decimal to %HighFidsiFormat.
    /// </summary>
    public static string FormatAmount(float amount, bool handleHighAmount, Rounding rounding, bool signed, int decimals = 0)
    {
        string result = string.Empty;
        float factor = Mathf.Pow(10f, decimals);

        // modify float according to new parameters
        amount *= Mathf.Pow(10f, decimals);
        // Rounding.None matches no case, so the value keeps its full precision and only the
        // ToString call limits the decimals.
        switch (rounding)
        {
            case Rounding.Floor:
                amount = Mathf.Floor(amount);
                break;
            case Rounding.Ceil:
                amount = Mathf.Ceil(amount);
                break;
            case Rounding.Round:
                amount = Mathf.Round(amount);
                break;
        }
        amount /= factor;

        // apply formatting
        if (handleHighAmount)
        {
            // Bands: below 1000 as is; 1000 to 9999 in thousands with one decimal; up to 999998 in
            // thousands with none; 999999 to 9999999 in millions with one decimal; above that in
            // millions with none. Negative amounts are always below 1000, so they are never
            // abbreviated.
            if (amount < 1000)
            {
                result = amount.ToString(decimals, false, signed);
            }
            else if (amount < 10000)
            {
                result = Localize("%HighFidsiFormat", (amount * 0.001f).ToString(1, false, signed));
            }
            else if (amount < 999999)
            {
                result = Localize("%HighFidsiFormat", (amount * 0.001f).ToString(0, false, signed));
            }
            else if (amount < 10000000)
            {
                result = Localize("%VeryHighFidsiFormat", (amount * 0.000001f).ToString(1, false, signed));
            }
            else
            {
                result = Localize("%VeryHighFidsiFormat", (amount * 0.000001f).ToString(0, false, signed));
            }

        }
        else
        {
            result = amount.ToString(decimals, false, signed);
        }

        return result;
    }

    /// <summary>
    /// The boolean form picks Floor when floor is true and Round otherwise, and always uses zero
    /// decimals.
    /// </summary>
    public static string FormatAmount(float amount, bool handleHighAmount, bool floor, bool signed)
    {
        return FormatAmount(amount, handleHighAmount, floor ? Rounding.Floor : Rounding.Round, signed, 0);
    }

    /// <summary>
    /// Shared by MergeCosts and MergeAndFormatCosts. Each MergeCosts call clears and refills it, so
    /// a returned reference stays valid only until the next call.
    /// </summary>
    private static readonly Dictionary<CostProperties, float> MergeCostDictionnary = new Dictionary<CostProperties, float>();

    /// <summary>
    /// Dictionary key that groups costs by resource and by the two instant flags. Two costs merge
    /// only when all three fields match.
    /// </summary>
    public struct CostProperties : IEquatable<CostProperties>
    {
        public readonly StaticString ResourceName;
        public readonly bool Instant;
        public readonly bool InstantOnCompletion;

        public CostProperties(ICost cost) : this(cost.ResourceName, cost.Instant, cost.InstantOnCompletion)
        {
        }

        public CostProperties(StaticString resourceName, bool instant, bool instantOnCompletion)
        {
            this.ResourceName = resourceName;
            this.Instant = instant;
            this.InstantOnCompletion = instantOnCompletion;
        }

        public override int GetHashCode()
        {
            // The hash comes from an anonymous object over the three fields. It combines the same
            // fields that Equals compares, so equal keys hash alike.
            return new { this.ResourceName, this.Instant, this.InstantOnCompletion }.GetHashCode();
        }

        /// <summary>
        /// Dictionary's default comparer uses this IEquatable implementation for the struct, so
        /// merging in MergeCosts depends on this field-by-field comparison.
        /// </summary>
        public bool Equals(CostProperties other)
        {
            return this.ResourceName == other.ResourceName
                   && this.Instant == other.Instant
                   && this.InstantOnCompletion == other.InstantOnCompletion;
        }
    }

    /// <summary>
    /// Resolves each cost with bonuses and then applies multiplier, joining the results with two
    /// spaces. Each entry is the amount with zero decimals, a space and the resource symbol.
    /// Instant costs the empire cannot pay are colored UnaffordableCost. It returns an empty string
    /// when there are no costs, and a magenta '(missing context)' when the context is null.
    /// </summary>
    public static string FormatCosts(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables = null, ICost[] costs = null, float multiplier = 1f)
    {
        if (costs == null)
        {
            // An explicit costs array takes precedence. The provider's own costs are used only
            // when none is passed.
            costs = costProvider.Costs;
        }
        if (costs == null)
        {
            return string.Empty;
        }
        if (costResolutionContext == null)
        {
            return ColorizeText("(missing context)", Color.magenta);
        }
        if (interpreterVariables == null)
        {
            interpreterVariables = new KeyValuePair<StaticString, object>[0];
        }
        DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
        Assert(agency != null);
        string formattedCosts = string.Empty;
        for (int i = 0; i < costs.Length; i++)
        {
            ICost cost = costs[i];
            float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, interpreterVariables);
            // The multiplier is applied after bonuses. Example: a cost resolving to 40 with
            // multiplier 0.5 shows 20.
            productionCostWithBonus *= multiplier;
            // Any nonzero float has an absolute value of at least float.Epsilon, so only zero
            // amounts are left out. The separator is added only before entries that are shown.
            if (Math.Abs(productionCostWithBonus) >= float.Epsilon)
            {
                if (!string.IsNullOrEmpty(formattedCosts))
                {
                    formattedCosts += "  ";
                }
                string costText = string.Empty;
                if (float.IsPositiveInfinity(productionCostWithBonus) || float.IsNegativeInfinity(productionCostWithBonus))
                {
                    // An infinite cost shows the localized infinite title directly followed by the
                    // symbol, with no space between them.
                    costText = Localize(InfiniteString) + GetSymbolString(cost.ResourceName, true);
                }
                else
                {
                    costText = productionCostWithBonus.ToString(0, false, false) + " " + GetSymbolString(cost.ResourceName, true);
                }
                // The affordability check is phrased as a withdrawal, so the cost is negated.
                // IsTransferOfResourcePossible receives it by reference and may adjust it.
                float transferAmount = -productionCostWithBonus;
                if (cost.Instant || cost.InstantOnCompletion)
                {
                    if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferAmount))
                    {
                        costText = ColorizeText(costText, GetColor("UnaffordableCost"));
                    }
                }
                formattedCosts += costText;
            }
        }
        return formattedCosts;
    }

    /// <summary>
    /// Merge costs from same resource type.
    /// </summary>
    public static Dictionary<CostProperties, float> MergeCosts(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables = null)
    {
        // Clearing first means the result reflects only this call, even when the guard below skips
        // the loop. With a null provider cost list or a null context, the dictionary comes back
        // empty.
        MergeCostDictionnary.Clear();

        if (costProvider.Costs != null && costResolutionContext != null)
        {
            if (interpreterVariables == null)
            {
                interpreterVariables = new KeyValuePair<StaticString, object>[0];
            }
            DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
            Assert(agency != null);
            for (int i = 0; i < costProvider.Costs.Length; i++)
            {
                ICost cost = costProvider.Costs[i];
                float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, interpreterVariables);
                if (Math.Abs(productionCostWithBonus) < float.Epsilon)
                {
                    continue;
                }
                var costProperties = new CostProperties(cost);
                // Costs sharing resource and instant flags are summed. Example: two instant costs
                // of the same resource resolving to 30 and 20 become one entry of 50, while a
                // non-instant cost of that resource stays separate.
                if (MergeCostDictionnary.ContainsKey(costProperties))
                {
                    MergeCostDictionnary[costProperties] += productionCostWithBonus;
                }
                else
                {
                    MergeCostDictionnary.Add(costProperties, productionCostWithBonus);
                }
            }
        }
        return MergeCostDictionnary;
    }

    /// <summary>
    /// Like FormatCosts, but it first merges costs through MergeCosts, so each resource and flag
    /// combination appears once. Affordability is checked on the merged total, not on each part.
    /// </summary>
    public static string MergeAndFormatCosts(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables = null)
    {
        if (costProvider.Costs == null)
        {
            return string.Empty;
        }
        if (costResolutionContext == null)
        {
            return ColorizeText("(missing context)", Color.magenta);
        }
        // The returned dictionary is ignored here because the loop below reads the same shared
        // MergeCostDictionnary that this call has just refilled.
        MergeCosts(costProvider, costResolutionContext, interpreterVariables);
        DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
        string formattedCosts = string.Empty;
        foreach (KeyValuePair<CostProperties, float> pair in MergeCostDictionnary)
        {
            if (!string.IsNullOrEmpty(formattedCosts))
            {
                formattedCosts += "  ";
            }

            CostProperties costProperties = pair.Key;
            float cost = pair.Value;
            string costText = cost.ToString(0, false, false) + " " + GetSymbolString(costProperties.ResourceName, true);

            float transferAmount = -cost;
            if (costProperties.Instant || costProperties.InstantOnCompletion)
            {
                if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, costProperties.ResourceName, ref transferAmount))
                {
                    costText = ColorizeText(costText, GetColor("UnaffordableCost"));
                }
            }
            formattedCosts += costText;
        }
        return formattedCosts;
    }

    /// <summary>
    /// Formats each cost through FormatCost with coloring on, joined by two spaces. Bonuses are not
    /// applied, because FormatCost resolves through GetProductionCost rather than
    /// GetProductionCostWithBonus.
    /// </summary>
    public static string FormatCosts(ICost[] costs, ICostResolutionContext costResolutionContext, InterpreterContext interpreterContext = null)
    {
        if (costs == null)
        {
            return string.Empty;
        }
        if (costResolutionContext == null)
        {
            return ColorizeText("(missing context)", Color.magenta);
        }
        string formattedCosts = string.Empty;
        for (int i = 0; i < costs.Length; i++)
        {
            if (!string.IsNullOrEmpty(formattedCosts))
            {
                formattedCosts += "  ";
            }
            formattedCosts += FormatCost(costs[i], costResolutionContext, interpreterContext, true);
        }
        return formattedCosts;
    }
    /// <summary>
    /// List form of the array overload above, with the same null handling and separators.
    /// </summary>
    public static string FormatCosts(List<ICost> costs, ICostResolutionContext costResolutionContext, InterpreterContext interpreterContext = null)
    {
        if (costs == null)
        {
            return string.Empty;
        }
        if (costResolutionContext == null)
        {
            return ColorizeText("(missing context)", Color.magenta);
        }
        string formattedCosts = string.Empty;
        for (int i = 0; i < costs.Count; i++)
        {
            if (!string.IsNullOrEmpty(formattedCosts))
            {
                formattedCosts += "  ";
            }
            formattedCosts += FormatCost(costs[i], costResolutionContext, interpreterContext, true);
        }
        return formattedCosts;
    }

    /// <summary>
    /// Formats a single cost without bonuses. A null context yields the magenta placeholder, or an
    /// empty string when colorizedOutput is false. A zero amount yields an empty string.
    /// Affordability coloring of instant costs happens only when colorizedOutput is true.
    /// </summary>
    public static string FormatCost(ICost cost, ICostResolutionContext costResolutionContext, InterpreterContext interpreterContext = null, bool colorizedOutput = true)
    {
        if (costResolutionContext == null)
        {
            if (colorizedOutput)
            {
                return ColorizeText("(missing context)", Color.magenta);
            }
            return string.Empty;
        }
        else
        {
            if (cost == null)
            {
                // Unlike a null context, a null cost is treated as a caller error and throws.
                throw new NullReferenceException("cost");
            }
            // When an interpreter context is given, its overload is used. Otherwise the
            // variable-array overload is called with null, and the cast is needed to choose that
            // overload.
            float productionCost = (interpreterContext != null) ? DepartmentOfTheTreasury.GetProductionCost(costResolutionContext, cost, interpreterContext) : DepartmentOfTheTreasury.GetProductionCost(costResolutionContext, cost, (KeyValuePair<StaticString, object>[])null);
            if (Math.Abs(productionCost) < float.Epsilon)
            {
                return string.Empty;
            }
            string costText;
            if (float.IsPositiveInfinity(productionCost) || float.IsNegativeInfinity(productionCost))
            {
                costText = Localize(InfiniteString) + GetSymbolString(cost.ResourceName, true);
            }
            else
            {
                costText = productionCost.ToString(0, false, false) + " " + GetSymbolString(cost.ResourceName, colorizedOutput);
            }
            if (colorizedOutput)
            {
                if (cost.Instant || cost.InstantOnCompletion)
                {
                    float transferAmount = -productionCost;
                    // Without an empire there is no treasury agency to ask, so the error is logged
                    // and nothing is shown for this cost.
                    if (costResolutionContext.Empire == null)
                    {
                        LogError("The empire of the CostResolutionContext is null");
                        return string.Empty;
                    }
                    DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
                    Assert(agency != null);
                    if (!agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferAmount))
                    {
                        costText = ColorizeText(costText, GetColor("UnaffordableCost"));
                    }
                }
            }
            return costText;
        }
    }

    /// <summary>
    /// A missing or ignorable failure yields only the localized base description. Otherwise the
    /// failure text is built by FormatFailure, without an interpreter context.
    /// </summary>
    public static string FormatFailureInfo(string baseDescription, FailureInfo failureInfo)
    {
        if (failureInfo == null || failureInfo.IsIgnorable)
        {
            return Localize(baseDescription);
        }
        return FormatFailure(baseDescription, failureInfo.Flag, failureInfo.Parameter, failureInfo.CostResolutionContext, null);
    }

    public static string FormatFailureInfos(List<FailureInfo> failureInfos)
    {
        return FormatFailureInfos(string.Empty, failureInfos);
    }

    /// <summary>
    /// Returns the base description unchanged for a null list. Otherwise the first non-ignorable
    /// failure alone is formatted through FormatFailure. If every entry is ignorable, or the list
    /// is empty, the localized base description is returned.
    /// </summary>
    public static string FormatFailureInfos(string baseDescription, List<FailureInfo> failureInfos)
    {
        if (failureInfos == null)
        {
            return baseDescription;
        }
        for (int i = 0; i < failureInfos.Count; i++)
        {
            FailureInfo failureInfo = failureInfos[i];
            if (!failureInfo.IsIgnorable || failureInfos.Count <= 0)
            {
                return FormatFailure(baseDescription, failureInfo.Flag, failureInfo.Parameter, failureInfo.CostResolutionContext, null);
            }
        }
        return Localize(baseDescription);
    }

    /// <summary>
    /// Same selection as the List overload, but with no null fallback. The asserted collection is
    /// read directly.
    /// </summary>
    public static string FormatFailureInfos(string baseDescription, ReadOnlyCollection<FailureInfo> failureInfos)
    {
        AssertNotNull(failureInfos);
        for (int i = 0; i < failureInfos.Count; i++)
        {
            FailureInfo failureInfo = failureInfos[i];
            if (!failureInfo.IsIgnorable || failureInfos.Count <= 0)
            {
                return FormatFailure(baseDescription, failureInfo.Flag, failureInfo.Parameter, failureInfo.CostResolutionContext, null);
            }
        }
        return Localize(baseDescription);
    }

    /// <summary>
    /// Builds a red failure message: the base text, a blank line, then the localized "%Failure" +
    /// flag + "Description" text in '#E73C3C#', closed by RevertString. The parameter is formatted
    /// by type. A float is shown with no decimals and a cost array is formatted as costs. Other
    /// values are tried as a technology descriptor, then as a GuiElement title, then as a
    /// localization key.
    /// </summary>
    public static string FormatFailure(string baseDescription, string failureFlag, object failureParameter = null, ICostResolutionContext costResolutionContext = null, InterpreterContext interpreterContext = null)
    {
        string baseText = baseDescription;
        // The base description is localized only when it looks like a key starting with '%', so
        // plain prose can be passed as is.
        if (IsLocalizationKey(baseText))
        {
            baseText = Localize(baseDescription);
        }
        if (string.IsNullOrEmpty(failureFlag))
        {
            return baseText;
        }
        string formattedText = string.Empty;
        // With no base description, the message starts directly with the red failure line and no
        // blank-line gap.
        if (!string.IsNullOrEmpty(baseDescription))
        {
            formattedText = baseText + "\n\n";
        }
        formattedText += "#E73C3C#";
        // Example: a flag of "Foo" looks up "%FailureFooDescription". The localized pattern may
        // hold a {0} placeholder for the parameter text.
        string failureKey = "%Failure" + failureFlag + "Description";
        if (failureParameter == null)
        {
            formattedText += Localize(failureKey);
        }
        else
        {
            string parameterText;
            if (failureParameter is float)
            {
                float amount = (float)failureParameter;
                parameterText = amount.ToString(0, false, false);
                formattedText += Localize(failureKey, parameterText);
            }
            else
            {
                parameterText = failureParameter.ToString();
                ICost[] costArray = failureParameter as ICost[];
                if (costArray != null)
                {
                    // The cost list is preceded by a revert so that its own affordability colors
                    // show. The red opener after it restores the failure color for the rest of the
                    // sentence.
                    formattedText += Localize(failureKey, RevertString + FormatCosts(costArray, costResolutionContext, interpreterContext) + "#E73C3C#");
                }
                else
                {
                    // A descriptor can map to several technologies. Each matching title is shown
                    // in VariableColorString and then returns to red.
                    List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(parameterText);
                    if (technologyNamesByDescriptor != null && technologyNamesByDescriptor.Count > 0)
                    {
                        if (technologyNamesByDescriptor.Count == 1)
                        {
                            parameterText = VariableColorString + Localize(GetTitle(technologyNamesByDescriptor[0])) + "#E73C3C#";
                        }
                        else
                        {
                            parameterText = string.Empty;
                            for (int i = 0; i < technologyNamesByDescriptor.Count; i++)
                            {
                                string technologyTitle = Localize(GetTitle(technologyNamesByDescriptor[i]));
                                // Titles already in the text are skipped, so technologies sharing
                                // a localized title appear once. Later titles are joined with the
                                // localized "%Or".
                                if (!parameterText.Contains(technologyTitle))
                                {
                                    if (parameterText != string.Empty)
                                    {
                                        parameterText += " " + Localize("%Or") + " ";
                                    }
                                    parameterText += VariableColorString + Localize(GetTitle(technologyNamesByDescriptor[i])) + "#E73C3C#";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Parameters that are not technologies are tried as a GuiElement name for
                        // its title first, then as a localization key. Otherwise the raw ToString
                        // text is used.
                        GuiElement guiElement = GetGuiElement(parameterText);
                        if (guiElement != null)
                        {
                            parameterText = Localize(guiElement.Title);
                        }
                        else if (IsLocalizationKey(parameterText))
                        {
                            parameterText = Localize(parameterText);
                        }
                    }
                    formattedText += Localize(failureKey, parameterText);
                }
            }
        }
        return formattedText + RevertString;
    }

    /// <summary>
    /// Resets the button to full opacity and clears the hint's technology. Then, for each
    /// MustHaveTechnology failure, it finds the first technology in the descriptor whose
    /// prerequisites the player empire meets. That technology becomes the hint target, and the
    /// button stays clickable so the player can jump to it.
    /// </summary>
    public static void FormatButtonHint(AgeTransform button, List<FailureInfo> failureInfos, bool manualFade = true)
    {
        if (button != null)
        {
            button.Alpha = 1f;
            GuiButtonHint component = button.GetComponent<GuiButtonHint>();
            if (component != null)
            {
                component.GuiTechnology = null;
            }
            if (failureInfos.Count > 0)
            {
                for (int i = 0; i < failureInfos.Count; i++)
                {
                    FailureInfo failureInfo = failureInfos[i];
                    if (failureInfo.Flag == FailureFlags.MustHaveTechnology)
                    {
                        string descriptor = failureInfo.Parameter.ToString();
                        List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(descriptor);
                        for (int j = 0; j < technologyNamesByDescriptor.Count; j++)
                        {
                            GuiTechnology2 guiTechnology = GuiWrapperProviderService.GetGuiTechnology2(technologyNamesByDescriptor[j]);
                            // CheckPrerequisites is given the Discard construction flag, and only
                            // technologies that pass it become the hint target.
                            if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites((SimulationObject)PlayerEmpire, guiTechnology.TechnologyDefinition, ConstructionFlags.Discard))
                            {
                                if (component != null)
                                {
                                    component.GuiTechnology = guiTechnology;
                                    // The button is enabled so the hint click works. With
                                    // manualFade its alpha is set to the disabled fade factor, so
                                    // it still looks unavailable.
                                    button.Enable = true;
                                    if (manualFade)
                                    {
                                        button.Alpha = button.FadeOnDisableFactor;
                                    }
                                    AgeTooltip ageTooltip = button.AgeTooltip;
                                    if (ageTooltip != null)
                                    {
                                        // A line is appended to whatever tooltip content is
                                        // already there, explaining that clicking opens the
                                        // missing technology.
                                        ageTooltip.Content = ageTooltip.Content + "\n" + Localize("%MissingTechnologyClickDescription");
                                    }
                                }
                                // Only the inner loop is left, so later MustHaveTechnology
                                // failures in the list are still processed and can replace the
                                // chosen technology.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Single-failure version of the list overload above, with the same reset, technology search
    /// and button changes.
    /// </summary>
    public static void FormatButtonHint(AgeTransform button, FailureInfo failureInfo, bool manualFade = true)
    {
        if (button != null)
        {
            button.Alpha = 1f;
            GuiButtonHint component = button.GetComponent<GuiButtonHint>();
            if (component != null)
            {
                component.GuiTechnology = null;
            }
            if (failureInfo.Flag == FailureFlags.MustHaveTechnology)
            {
                string descriptor = failureInfo.Parameter.ToString();
                List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(descriptor);
                for (int j = 0; j < technologyNamesByDescriptor.Count; j++)
                {
                    GuiTechnology2 guiTechnology = GuiWrapperProviderService.GetGuiTechnology2(technologyNamesByDescriptor[j]);
                    if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites((SimulationObject)PlayerEmpire, guiTechnology.TechnologyDefinition, ConstructionFlags.Discard))
                    {
                        if (component != null)
                        {
                            component.GuiTechnology = guiTechnology;
                            button.Enable = true;
                            if (manualFade)
                            {
                                button.Alpha = button.FadeOnDisableFactor;
                            }
                            AgeTooltip ageTooltip = button.AgeTooltip;
                            if (ageTooltip != null)
                            {
                                ageTooltip.Content = ageTooltip.Content + "\n" + Localize("%MissingTechnologyClickDescription");
                            }
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false when the button or its GuiButtonHint component is missing. Otherwise the
    /// component decides.
    /// </summary>
    public static bool IsHintActive(AgeTransform button)
    {
        if (button != null)
        {
            GuiButtonHint guiButtonHint = button.GetComponent<GuiButtonHint>();
            if (guiButtonHint != null)
            {
                return guiButtonHint.IsActive();
            }
        }
        return false;
    }

    /// <summary>
    /// Forwards to the button's GuiButtonHint. It returns false when there is no button or no
    /// component, so callers can fall back to the normal click action.
    /// </summary>
    public static bool ActivateHint(AgeTransform button)
    {
        if (button != null)
        {
            GuiButtonHint guiButtonHint = button.GetComponent<GuiButtonHint>();
            if (guiButtonHint != null)
            {
                return guiButtonHint.ActivateHint();
            }
        }
        return false;
    }

    /// <summary>
    /// Produces "value symbol", for example a value of 12.5 with 0 digits followed by the colorized
    /// resource symbol.
    /// </summary>
    public static string FormatMoneyUpkeep(string indentifier, float upkeepValue, int digitsNb = 0)
    {
        return string.Format("{0} {1}", upkeepValue.ToString(digitsNb, false, false), GetSymbolString(indentifier, true));
    }

    /// <summary>
    /// Unity rich-text version of a single cost. It applies bonuses without a cost provider and
    /// colors the number with the resource's own GuiElement color, or with UnaffordableCost when an
    /// instant cost cannot be paid. Unlike FormatCost, no symbol is appended and zero amounts are
    /// not skipped.
    /// </summary>
    public static string FormatCost_UnityGUI(ICost cost, ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables = null)
    {
        if (interpreterVariables == null)
        {
            interpreterVariables = new KeyValuePair<StaticString, object>[0];
        }
        DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
        Assert(agency != null);
        string costText = string.Empty;
        float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, null, cost, interpreterVariables);
        float transferAmount = -productionCostWithBonus;
        if (!string.IsNullOrEmpty(costText))
        {
            costText += "  ";
        }
        // The short-circuit means the treasury is queried only for instant costs. Every other cost
        // gets its resource color.
        if ((cost.Instant || cost.InstantOnCompletion) && !agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferAmount))
        {
            costText += ColorizeText_UnityGUI(productionCostWithBonus.ToString(0, false, false), GetColor("UnaffordableCost"));
        }
        else
        {
            costText += ColorizeText_UnityGUI(productionCostWithBonus.ToString(0, false, false), GetColor(cost.ResourceName));
        }
        return costText;
    }

    /// <summary>
    /// Provider-wide version of FormatCost_UnityGUI, joining entries with two spaces. Zero amounts
    /// are still printed.
    /// </summary>
    public static string FormatCosts_UnityGUI(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables = null)
    {
        if (costProvider.Costs == null)
        {
            return string.Empty;
        }
        if (interpreterVariables == null)
        {
            interpreterVariables = new KeyValuePair<StaticString, object>[0];
        }
        DepartmentOfTheTreasury agency = costResolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
        Assert(agency != null);
        string formattedCosts = string.Empty;
        for (int i = 0; i < costProvider.Costs.Length; i++)
        {
            ICost cost = costProvider.Costs[i];
            float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, interpreterVariables);
            float transferAmount = -productionCostWithBonus;
            if (!string.IsNullOrEmpty(formattedCosts))
            {
                formattedCosts += "  ";
            }
            if ((cost.Instant || cost.InstantOnCompletion) && !agency.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref transferAmount))
            {
                formattedCosts += ColorizeText_UnityGUI(productionCostWithBonus.ToString(0, false, false), GetColor("UnaffordableCost"));
            }
            else
            {
                formattedCosts += ColorizeText_UnityGUI(productionCostWithBonus.ToString(0, false, false), GetColor(cost.ResourceName));
            }
        }
        return formattedCosts;
    }

    /// <summary>
    /// Shows the base values of the provider's costs with no context, bonuses or affordability
    /// check. Entries are joined by a single space, and each value is followed directly by its
    /// symbol.
    /// </summary>
    public static string FormatRawCosts(ICostProvider costProvider, KeyValuePair<StaticString, object>[] interpreterVariables = null)
    {
        if (costProvider.Costs == null)
        {
            return string.Empty;
        }
        if (interpreterVariables == null)
        {
            interpreterVariables = new KeyValuePair<StaticString, object>[0];
        }
        string formattedCosts = string.Empty;
        for (int i = 0; i < costProvider.Costs.Length; i++)
        {
            ICost cost = costProvider.Costs[i];
            if (!string.IsNullOrEmpty(formattedCosts))
            {
                formattedCosts += " ";
            }
            // Resolving with a null context gives the unmodified base value.
            float value = cost.GetValue(null);
            if (float.IsPositiveInfinity(value) || float.IsNegativeInfinity(value))
            {
                formattedCosts = formattedCosts + Localize(InfiniteString) + GetSymbolString(cost.ResourceName, true);
            }
            else
            {
                // Concatenating a float uses its default string form, so decimals appear as
                // stored, unlike the zero-decimal formatting elsewhere.
                formattedCosts = formattedCosts + value + GetSymbolString(cost.ResourceName, true);
            }
        }
        return formattedCosts;
    }

    /// <summary>
    /// Looked up on every access and asserted non-null in diagnostic builds. Code that may run
    /// before the service exists should test GuiServiceAvailable first.
    /// </summary>
    public static IGuiService GuiService
    {
        get
        {
            IGuiService guiService = Services.GetService<IGuiService>();
            AssertNotNull(guiService);
            return guiService;
        }
    }

    /// <summary>
    /// Tests for the service without asserting, for code that runs before or after the GUI service
    /// exists.
    /// </summary>
    public static bool GuiServiceAvailable
    {
        get
        {
            return !(Services.GetService<IGuiService>() == null);
        }
    }

    public static IGuiGameWindowService GuiGameWindowService
    {
        get
        {
            IGuiGameWindowService guiGameWindowService = Services.GetService<IGuiGameWindowService>();
            AssertNotNull(guiGameWindowService);
            return guiGameWindowService;
        }
    }

    public static bool GuiGameWindowServiceAvailable
    {
        get
        {
            return !(Services.GetService<IGuiGameWindowService>() == null);
        }
    }

    public static IGuiNotificationService GuiNotificationService
    {
        get
        {
            IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
            AssertNotNull(guiNotificationService);
            return guiNotificationService;
        }
    }

    public static IGuiNotificationOptionsService GuiNotificationSettingsService
    {
        get
        {
            IGuiNotificationOptionsService guiNotificationOptionsService = Services.GetService<IGuiNotificationOptionsService>();
            AssertNotNull(guiNotificationOptionsService);
            return guiNotificationOptionsService;
        }
    }

    public static IGuiWrapperProviderService GuiWrapperProviderService
    {
        get
        {
            IGuiWrapperProviderService guiWrapperProviderService = Services.GetService<IGuiWrapperProviderService>();
            AssertNotNull(guiWrapperProviderService);
            return guiWrapperProviderService;
        }
    }

    public static IInputOptionsService InputOptionsService
    {
        get
        {
            IInputOptionsService inputOptionsService = Services.GetService<IInputOptionsService>();
            AssertNotNull(inputOptionsService);
            return inputOptionsService;
        }
    }

    /// <summary>
    /// Returns the service without asserting, so callers must handle null themselves.
    /// </summary>
    public static IChromaService ChromaService
    {
        get
        {
            return Services.GetService<IChromaService>();
        }
    }

    /// <summary>
    /// Uses an 'as' cast, so it yields null when the game service holds a game of another type.
    /// </summary>
    public static Game Game
    {
        get
        {
            IGameService gameService = Services.GetService<IGameService>();
            AssertNotNull(gameService);
            return gameService.Game as Game;
        }
    }

    /// <summary>
    /// Depends on Game, so it is false both with no game loaded and when the loaded game is of
    /// another type.
    /// </summary>
    public static bool IsInGame
    {
        get
        {
            return Game != null;
        }
    }

    /// <summary>
    /// Read through the game-window service, so it reflects that window's current player.
    /// </summary>
    public static Empire PlayerEmpire
    {
        get
        {
            if (GuiGameWindowService != null)
            {
                return GuiGameWindowService.PlayerEmpire;
            }
            return null;
        }
    }

    /// <summary>
    /// Combines PlayerEmpire with the wrapper provider to return the GUI-side wrapper. It is null
    /// when either one is missing.
    /// </summary>
    public static GuiEmpire PlayerGuiEmpire
    {
        get
        {
            if (PlayerEmpire != null && GuiWrapperProviderService != null)
            {
                return GuiWrapperProviderService.GetGuiEmpire(PlayerEmpire);
            }
            return null;
        }
    }

    public static IDatabase<GuiElement> GuiElementsDatabase
    {
        get
        {
            return Databases.GetDatabase<GuiElement>(true);
        }
    }

    /// <summary>
    /// Coroutine that polls the service locator once per frame. It ends only after the service
    /// registers, so a service that never appears keeps it running.
    /// </summary>
    public static IEnumerator WaitForService<T>() where T : class, IService
    {
        T service = Services.GetService<T>();
        while (service == null)
        {
            yield return null;
            service = Services.GetService<T>();
        }
        yield break;
    }

    /// <summary>
    /// Same polling as WaitForService, then passes the found service to action exactly once.
    /// </summary>
    public static IEnumerator WaitForServiceThenAssign<T>(Action<T> action) where T : class, IService
    {
        AssertNotNull(action);
        T service = Services.GetService<T>();
        while (service == null)
        {
            yield return null;
            service = Services.GetService<T>();
        }
        action(service);
        yield break;
    }

    /// <summary>
    /// Polls through the weak-reference lookup each frame and hands the result to action once it is
    /// non-null.
    /// </summary>
    public static IEnumerator WaitForServiceThenAssignWeakRef<T>(Action<Cyrotor.WeakReference<T>> action) where T : class, IService
    {
        AssertNotNull(action);
        T service = (T) Services.GetServiceWeakRef<T>();
        while (service == null)
        {
            yield return null;
            service = (T) Services.GetServiceWeakRef<T>();
        }
        action((Cyrotor.WeakReference<T>) service);
        yield break;
    }

    public static PlayerController GetActivePlayerController()
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        AssertNotNull(playerControllerRepositoryService);
        return playerControllerRepositoryService.ActivePlayerController;
    }

    /// <summary>
    /// Returns whatever the GuiElement database holds for the name. The generic overload below
    /// narrows the result.
    /// </summary>
    public static GuiElement GetGuiElement(StaticString guiElementName)
    {
        return GuiElementsDatabase.GetValue(guiElementName);
    }

    /// <summary>
    /// Yields null both when the element is missing and when it is not of type T.
    /// </summary>
    public static T GetGuiElement<T>(StaticString guiElementName) where T : GuiElement
    {
        return GetGuiElement(guiElementName) as T;
    }
                    
    public static ExtendedGuiElement GetExtendedGuiElement(StaticString guiElementName)
    {
        GuiElement guiElement = GuiElementsDatabase.GetValue(guiElementName);
        return guiElement as ExtendedGuiElement;
    }

    public static string GetTitle(StaticString guiElementName)
    {
        return Cyrotor.Unity.Gui.Gui.GetTitle(guiElementName);
    }

    public static string GetAltTitle(StaticString extendedGuiElementName)
    {
        return Cyrotor.Unity.Gui.Gui.GetAltTitle(extendedGuiElementName);
    }

    public static string GetDescription(StaticString guiElementName)
    {
        return Cyrotor.Unity.Gui.Gui.GetDescription(guiElementName);
    }

    public static Texture2D GetTexture(StaticString guiElementName, StaticString size, Texture2D fallbackTexture = null)
    {
        return Cyrotor.Unity.Gui.Gui.GetTexture(guiElementName, size, fallbackTexture);
    }

    /// <summary>
    /// A null element is logged as an error. The caller then gets its fallback, or Unity's white
    /// texture, instead of null.
    /// </summary>
    public static Texture2D GetTexture(GuiElement guiElement, StaticString size, Texture2D fallbackTexture = null)
    {
        if (guiElement == null)
        {
            LogError("Cannot find GuiElement. Returning fallback texture.");
            return fallbackTexture ?? Texture2D.whiteTexture;
        }
        return Cyrotor.Unity.Gui.Gui.GetTexture(guiElement, size, fallbackTexture);
    }

    /// <summary>
    /// Looks for a skin variant of the element, registered under the element's name with the skin
    /// name appended. The variant is used only when the player empire has motherships and the skin
    /// is the mothership skin, or when the skin matches the faction's custom ship skin.
    /// </summary>
    public static bool TryGetSkinnedTexture(GuiElement guielement, StaticString size, out Texture2D texture)
    {
        SkinnedGuiElement element = guielement as SkinnedGuiElement;
        if (element != null && !string.IsNullOrEmpty(element.SkinName))
        {
            if ((PlayerEmpire.HasMotherships && element.SkinName == SkinnedGuiElement.MothershipSkinName) ||
               PlayerEmpire.FactionShipsCustomSkin == element.SkinName)
            {
                var skinnedElement = GetGuiElement((StaticString)(element.Name + element.SkinName));
                if (skinnedElement != null)
                {
                    for (int i = 0; i < skinnedElement.Icons.IconDefinitions.Length; i++)
                    {
                        GuiElementIconCollection.IconDefinition iconDefinition = skinnedElement.Icons.IconDefinitions[i];
                        // Success requires the variant to declare an icon of the requested size.
                        // Otherwise the method reports false and leaves texture null.
                        if (iconDefinition.Size == size)
                        {
                            texture = GetTexture(skinnedElement, size);
                            return true;
                        }
                    }
                }
            }
        }
        texture = null;
        return false;
    }

    public static Texture2D GetTransparentTexture()
    {
        return AgeManager.Instance.FindDynamicTexture("Bitmaps/Atlased/Transparent", false, false);
    }

    /// <summary>
    /// Sizes the image from its texture's pixel size, scaled by the current upscale factor divided
    /// by 1.5. Example: a 64-pixel-wide texture at factor 3 becomes 128 wide, and at factor 1.5 it
    /// stays 64. Nothing changes when the image is null.
    /// </summary>
    public static void ForceRealTextureSize(AgePrimitiveImage imagePrimitive, bool autoCenter = false)
    {
        if (imagePrimitive.Image != null)
        {
            float imageWidth = imagePrimitive.Image.width;
            float imageHeight = imagePrimitive.Image.height;
            imagePrimitive.AgeTransform.Width = imageWidth * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
            imagePrimitive.AgeTransform.Height = imageHeight * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
            if (autoCenter)
            {
                // Centering places the top-left corner at 50% and then pulls it back by half the
                // computed size in each direction.
                imagePrimitive.AgeTransform.PercentLeft = 50f;
                imagePrimitive.AgeTransform.PixelOffsetLeft = -0.5f * imagePrimitive.AgeTransform.Width;
                imagePrimitive.AgeTransform.PercentTop = 50f;
                imagePrimitive.AgeTransform.PixelOffsetTop = -0.5f * imagePrimitive.AgeTransform.Height;
            }
        }
    }

    public static string GetSymbolString(StaticString extendedGuiElementName, bool colorized = true, bool returnAltTitleIfEmpty = false)
    {
        return Cyrotor.Unity.Gui.Gui.GetSymbolString(extendedGuiElementName, colorized, returnAltTitleIfEmpty);
    }

    public static string GetSymbolString(ExtendedGuiElement extendedGuiElement, bool colorized = true)
    {
        return Cyrotor.Unity.Gui.Gui.GetSymbolString(extendedGuiElement, colorized);
    }

    /// <summary>
    /// Turns a bracketed symbol into its centered variant by inserting "Center" before the closing
    /// bracket. Example: '[Abc]' becomes '[AbcCenter]'. Any other string is returned unchanged.
    /// </summary>
    public static string GetCenteredSymbolString(string symbolString)
    {
        if (!string.IsNullOrEmpty(symbolString) && symbolString[0] == '[' && symbolString[symbolString.Length - 1] == ']')
        {
            return string.Concat(symbolString.Substring(0, symbolString.Length - 1), "Center]");
        }
        return symbolString;
    }

    public static AgeModifierSetTemplate GetStyleTemplate(StaticString templateName)
    {
        return GuiService.FindModifierSetTemplate(templateName);
    }

    public static Camera GetCamera()
    {
        ICameraService cameraService = Services.GetService<ICameraService>();
        AssertNotNull(cameraService);
        return cameraService.Camera;
    }

    public static Cyrotor.Unity.View.Cursor GetCursor()
    {
        ICursorService cursorService = Services.GetService<ICursorService>();
        AssertNotNull(cursorService);
        return cursorService.CurrentCursor;
    }

    public static void AddMouseCursorKey(StaticString mouseCursorKey)
    {
        IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
        if (mouseCursorService != null)
        {
            mouseCursorService.AddKey(mouseCursorKey);
        }
    }

    public static void RemoveMouseCursorKey(StaticString mouseCursorKey)
    {
        IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
        if (mouseCursorService != null)
        {
            mouseCursorService.RemoveKey(mouseCursorKey);
        }
    }

    /// <summary>
    /// Turns the world camera back on. This only happens while a game is loaded, because the
    /// pre-render hook handler is looked up only then.
    /// </summary>
    public static void ShowGalaxyForOptimization()
    {
        if (IsInGame)
        {
            CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);
            cameraPreRenderHookHandler.WorldCamera.enabled = true;
        }
    }

    /// <summary>
    /// Disables the world camera while a game is loaded. ShowGalaxyForOptimization restores it.
    /// </summary>
    public static void HideGalaxyForOptimization()
    {
        if (IsInGame)
        {
            CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);
            cameraPreRenderHookHandler.WorldCamera.enabled = false;
        }
    }

    /// <summary>
    /// Runs the checks in order and reports the first failure as a FailureFlags value: services or
    /// window not ready, game not ready, already saving, then battle. The flag can feed
    /// FormatFailure to explain why saving is blocked.
    /// </summary>
    public static bool CanSave(out StaticString failureFlag)
    {
        failureFlag = null;
        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
        if (gameSerializationService == null || !GuiGameWindowServiceAvailable || GuiGameWindowService.IsInLoadingWindow)
        {
            failureFlag = FailureFlags.NotReady;
            return false;
        }
        if (!GuiGameWindowService.GameReady)
        {
            failureFlag = FailureFlags.NotInGame;
            return false;
        }
        if (GuiGameWindowService.IsSaving)
        {
            failureFlag = FailureFlags.GameIsSaving;
            return false;
        }
        if (GuiGameWindowService.IsInBattle)
        {
            failureFlag = FailureFlags.EncounterInProgress;
            return false;
        }
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        // Saving is also refused unless the active player's game state is the main turn state or
        // the finished-turn state. This last check sets the flag without returning early, and the
        // final comparison turns it into false.
        if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.GameInterface != null && !(playerControllerRepositoryService.ActivePlayerController.GameInterface.CurrentState is GameClientState_Turn_Main) && !(playerControllerRepositoryService.ActivePlayerController.GameInterface.CurrentState is GameClientState_Turn_Finished))
        {
            failureFlag = FailureFlags.NotInStateTurnMain;
        }
        return failureFlag == null;
    }

    /// <summary>
    /// Same pattern as CanSave, with extra conditions: the GUI windows must be loaded, no blocking
    /// or non-blocking message box may be visible, and the session must not be multiplayer.
    /// </summary>
    public static bool CanLoad(out StaticString failureFlag)
    {
        failureFlag = null;
        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
        if (gameSerializationService == null || !GuiGameWindowServiceAvailable || !GuiGameWindowService.GuiWindowsLoaded || GuiGameWindowService.IsInLoadingWindow)
        {
            failureFlag = FailureFlags.NotReady;
            return false;
        }
        MessageBoxWindow messageBoxWindow = GuiService.GetWindow<MessageBoxWindow>(true);
        MessageBoxNonBlockingWindow nonBlockingMessageBoxWindow = GuiService.GetWindow<MessageBoxNonBlockingWindow>(true);
        if (messageBoxWindow.Visible || nonBlockingMessageBoxWindow.Visible)
        {
            failureFlag = FailureFlags.NotReady;
            return false;
        }
        ISessionService sessionService = Services.GetService<ISessionService>();
        // Loading is refused in any session whose mode is not Single. With no session at all, this
        // check passes.
        if (sessionService != null && sessionService.Session != null && sessionService.Session.SessionMode != SessionMode.Single)
        {
            failureFlag = FailureFlags.InMultiplayerSession;
            return false;
        }
        if (GuiGameWindowService.IsSaving)
        {
            failureFlag = FailureFlags.GameIsSaving;
            return false;
        }
        if (GuiGameWindowService.IsInBattle)
        {
            failureFlag = FailureFlags.EncounterInProgress;
            return false;
        }
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.GameInterface != null && !(playerControllerRepositoryService.ActivePlayerController.GameInterface.CurrentState is GameClientState_Turn_Main) && !(playerControllerRepositoryService.ActivePlayerController.GameInterface.CurrentState is GameClientState_Turn_Finished))
        {
            failureFlag = FailureFlags.NotInStateTurnMain;
        }
        return failureFlag == null;
    }

    /// <summary>
    /// Appends a new line with the highlighted primary and secondary shortcuts, joined by the
    /// localized "%Or" and inserted into "%InputBindingsShortcutTitle". A combination equal to
    /// KeyCombination.None is skipped. If neither is bound, the string is left unchanged.
    /// </summary>
    public static void AddShortcutToLocalizedString(InputBinding inputBinding, ref string baseLocalizedString)
    {
        if (inputBinding == null || inputBinding.PrimaryKeyCombination == null)
        {
            return;
        }
        string shortcutsText = string.Empty;
        if (!inputBinding.PrimaryKeyCombination.Equals(KeyCombination.None))
        {
            shortcutsText += HighlightText(inputBinding.PrimaryKeyCombination.ToLocalizedString());
        }
        if (!inputBinding.SecondaryKeyCombination.Equals(KeyCombination.None))
        {
            if (!string.IsNullOrEmpty(shortcutsText))
            {
                shortcutsText = shortcutsText + " " + Localize("%Or") + " ";
            }
            shortcutsText += HighlightText(inputBinding.SecondaryKeyCombination.ToLocalizedString());
        }
        if (!string.IsNullOrEmpty(shortcutsText))
        {
            baseLocalizedString = baseLocalizedString + "\n" + Localize("%InputBindingsShortcutTitle", shortcutsText);
        }
    }

    /// <summary>
    /// Fills every value of the label's array-mode Text modifier with the localized text followed
    /// by a growing number of dots, so cycling through the values animates an ellipsis. Each
    /// precondition failure logs an error and leaves the modifier untouched.
    /// </summary>
    public static void ConfigureLabelAnimatedDots(AgeModifierSet labelModifierSet, string sourceText, bool delayFirstDot = true)
    {
        if (labelModifierSet.ModifierItems.Length == 0)
        {
            LogError("The Label Modifier Set has no Modifie Item.");
            return;
        }
        AgeModifierItem modifierItem;
        if (!labelModifierSet.TryGetModifierItem("AgePrimitiveLabel", "Text", out modifierItem))
        {
            LogError("The Label Modifier Set has no AgePrimitiveLabel modifier for the Text property.");
            return;
        }
        if (modifierItem.ModifierMode != AgeModifierMode.ArrayIndexSet || modifierItem.NumValues == 0)
        {
            LogError("The Modifier Item is not in Array Mode or have 0 Values");
            return;
        }
        string text = sourceText;
        if (IsLocalizationKey(text))
        {
            text = Localize(text);
        }
        // Example with text "Loading" and four values: with delayFirstDot the values are
        // "Loading", "Loading.", "Loading..", "Loading...". Without it, they are one dot longer
        // each.
        for (int i = 0; i < modifierItem.NumValues; i++)
        {
            if (!delayFirstDot || i > 0)
            {
                text += ".";
            }
            modifierItem.SetValue(i, text);
        }
    }

    /// <summary>
    /// Finds the local player's lobby slot. When Steam is running, it matches the slot whose member
    /// ID equals the session's user ID. Otherwise it takes the first human slot. It returns null
    /// when nothing matches.
    /// </summary>
    public static LobbySlot GetPlayerLobbySlot(Session session)
    {
        AssertNotNull(session);
        ILobbySlotProvider lobbySlotProvider = session;
        if (lobbySlotProvider == null)
        {
            LogWarning("Could not get the lobby slot provider.");
            return null;
        }
        ISteamService steamService = Services.GetService<ISteamService>();
        if (steamService != null && steamService.IsSteamRunning)
        {
            foreach (LobbySlot lobbySlot in lobbySlotProvider)
            {
                if (lobbySlot.SteamIDMember == session.SteamIDUser)
                {
                    return lobbySlot;
                }
            }
        }
        else
        {
            foreach (LobbySlot humanLobbySlot in lobbySlotProvider)
            {
                if (humanLobbySlot.IsHuman)
                {
                    return humanLobbySlot;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Opens the informative disclaimer once any major empire has achieved the "VictoryScore"
    /// condition. It does nothing when no game or empire list exists.
    /// </summary>
    public static void ShowLongGameDisclaimerIfNeeded()
    {
        if (Game == null || Game.Empires == null)
        {
            return;
        }
        bool scoreVictoryAchieved = false;
        foreach (MajorEmpire majorEmpire in Game.EnumerableMajorEmpires)
        {
            VictoryCondition victoryCondition = majorEmpire.GetVictoryCondition("VictoryScore");
            if (victoryCondition != null && victoryCondition.Achieved)
            {
                scoreVictoryAchieved = true;
                break;
            }
        }
        if (scoreVictoryAchieved)
        {
            DisclaimerModalWindow window = GuiService.GetWindow<DisclaimerModalWindow>(true);
            window.ShowInformative("%EarlyAccessLongGameTitle", "%EarlyAccessLongGameDescription");
        }
    }

    /// <summary>
    /// Only the UNITY_EDITOR symbol is listed, so outside the editor calls to this method disappear
    /// along with their arguments.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void RenameIfInUnityEditor(GameObject gameObject, string name)
    {
        gameObject.name = name;
    }

    /// <summary>
    /// Opener used to color variable parts of messages. It is the same value HighlightText uses.
    /// </summary>
    public static string VariableColorString = "#E3BDAC#";

    /// <summary>
    /// Closing marker that ends a '#RRGGBB#' color run. DecolorizeText also removes it, since it is
    /// eight characters long and starts and ends with '#'.
    /// </summary>
    public static string RevertString = "#REVERT#";

    /// <summary>
    /// Localization key for the infinite-amount title that cost formatting shows in place of a
    /// number.
    /// </summary>
    public static string InfiniteString = "%SubCategoryInfiniteTitle";

    /// <summary>
    /// Holds running or paused profiling stopwatches by identifier. Entries are added by
    /// StartProfiling and removed only by StopProfiling.
    /// </summary>
    private static Dictionary<string, Stopwatch> stopwatchesByIdentifiers = new Dictionary<string, Stopwatch>();

    /// <summary>
    /// A string counts as a localization key only when its first character is '%'. Null and empty
    /// strings never count.
    /// </summary>
    public static bool IsLocalizationKey(string input)
    {
        return !string.IsNullOrEmpty(input) && input[0] == '%';
    }

    /// <summary>
    /// The localizer's result is treated as missing when it comes back identical to the key.
    /// </summary>
    public static bool TryLocalize(string localizationKey, out string localizedElement)
    {
        localizedElement = AgeLocalizer.Instance.LocalizeString(localizationKey, null);
        return localizedElement != localizationKey;
    }

    public static string Localize(string localizationKey)
    {
        return AgeLocalizer.Instance.LocalizeString(localizationKey, null);
    }

    /// <summary>
    /// The localized text is used as a string.Format pattern, so its {0} placeholder receives the
    /// parameter.
    /// </summary>
    public static string Localize(string localizationKey, object parameter)
    {
        return string.Format(AgeLocalizer.Instance.LocalizeString(localizationKey, null), parameter);
    }

    public static string Localize(string localizationKey, object parameter1, object parameter2)
    {
        return string.Format(AgeLocalizer.Instance.LocalizeString(localizationKey, null), parameter1, parameter2);
    }

    public static string Localize(string localizationKey, object parameter1, object parameter2, object parameter3)
    {
        return string.Format(AgeLocalizer.Instance.LocalizeString(localizationKey, null), parameter1, parameter2, parameter3);
    }

    /// <summary>
    /// With no variables, the localized text is returned without going through string.Format, so
    /// literal braces in it cannot trigger format errors.
    /// </summary>
    public static string Localize(string localizationKey, params object[] variables)
    {
        if (variables.Length == 0)
        {
            return AgeLocalizer.Instance.LocalizeString(localizationKey, null);
        }
        return string.Format(AgeLocalizer.Instance.LocalizeString(localizationKey, null), variables);
    }

    public static string GetLocalizedTitle(StaticString guiElementName)
    {
        return Localize(GetTitle(guiElementName));
    }

    public static string GetLocalizedDescription(StaticString guiElementName)
    {
        return Localize(GetDescription(guiElementName));
    }

    /// <summary>
    /// Localizes the key and then appends the binding's shortcut line via
    /// AddShortcutToLocalizedString.
    /// </summary>
    public static string LocalizeWithShortcut(string localizationKey, InputBinding inputBinding)
    {
        string text = Localize(localizationKey);
        AddShortcutToLocalizedString(inputBinding, ref text);
        return text;
    }

    /// <summary>
    /// Resolves the name to an ExtendedGuiElement first. A missing or non-extended element is
    /// logged and gives null.
    /// </summary>
    public static GuiElementSoundCollection.SoundDefinition GetSoundDefinition(StaticString guiElementName, StaticString tagName)
    {
        ExtendedGuiElement extendedGuiElement = GetExtendedGuiElement(guiElementName);
        if (extendedGuiElement == null)
        {
            LogWarning("Cannot find the GuiElement '{0}'", new object[] { guiElementName });
            return null;
        }
        return GetSoundDefinition(extendedGuiElement, tagName);
    }

    public static GuiElementSoundCollection.SoundDefinition GetSoundDefinition(ExtendedGuiElement guiElement, StaticString tagName)
    {
        if (guiElement == null)
        {
            LogError("Trying to get a sound definition for tag '{0}' from a null gui element.", new object[] { tagName.ToString() });
            return null;
        }
        if (StaticString.IsNullOrEmpty(tagName))
        {
            LogWarning("Empty tag Name for GuiElement '{0}'", new object[] { guiElement.Name });
            return null;
        }
        GuiElementSoundCollection sounds = guiElement.Sounds;
        if (sounds == null)
        {
            return null;
        }
        // The sound collection's indexer picks the definition tagged with tagName. What it returns
        // for an unknown tag depends on that collection.
        return sounds[tagName];
    }

    /// <summary>
    /// Plays a resolved sound. An empty event name is silently ignored, music definitions go
    /// through PlayMusic, and all others are posted as one-shot events.
    /// </summary>
    public static void PlaySoundTag(GuiElementSoundCollection.SoundDefinition soundDefinition)
    {
        if (soundDefinition == null)
        {
            LogError("Trying to play a sound that has a null definition.");
            return;
        }
        if (string.IsNullOrEmpty(soundDefinition.EventName))
        {
            return;
        }
        if (soundDefinition.IsMusic)
        {
            AgeAudio.AgeAudioInterface.PlayMusic(3, soundDefinition.EventName);
            return;
        }
        AgeAudio.AgeAudioInterface.PostEvent(soundDefinition.EventName);
    }

    /// <summary>
    /// Resolves the sound by element and tag, then plays it. A missing definition logs an audio
    /// warning and skips playback.
    /// </summary>
    public static void PlaySound(StaticString extendedGuiElementName, StaticString soundType)
    {
        GuiElementSoundCollection.SoundDefinition soundDefinition = GetSoundDefinition(extendedGuiElementName, soundType);
        if (soundDefinition == null)
        {
            Audio.LogWarning("Missing SoundDefinition '{0}' of type '{1}' in GuiElement '{2}'", new object[] { soundType, soundType, extendedGuiElementName });
            return;
        }
        PlaySoundTag(soundDefinition);
    }

    /// <summary>
    /// Posts a numeric Wwise event as a non-positional 2D sound through the audio service.
    /// </summary>
    public static void PlaySound(uint wwiseEvent)
    {
        IAudioService audioService = Services.GetService<IAudioService>();
        AssertNotNull(audioService);
        audioService.Post2DEvent(wwiseEvent);
    }

    /// <summary>
    /// A null material is logged as a warning and ignored. Otherwise it is posted as a 2D event.
    /// </summary>
    public static void PlaySound(AudioMaterial audioMaterial)
    {
        if (audioMaterial == null)
        {
            LogWarning("The AudioMaterial is null.");
            return;
        }
        IAudioService audioService = Services.GetService<IAudioService>();
        AssertNotNull(audioService);
        audioService.Post2DEvent(audioMaterial);
    }

    /// <summary>
    /// Sets a Wwise switch group to the given state in the 2D audio context.
    /// </summary>
    public static void SetSwitch(uint wwiseSwitchGroup, uint wwiseSwitchState)
    {
        IAudioService audioService = Services.GetService<IAudioService>();
        AssertNotNull(audioService);
        audioService.Set2DSwitch(wwiseSwitchGroup, wwiseSwitchState);
    }

    /// <summary>
    /// GuiElement names for colors that GUI code passes to GetColor.
    /// </summary>
    public static class Colors
    {
        public static readonly StaticString LabelVariable = "ColorLabelVariable";
    }


    /// <summary>
    /// Keyboard-lighting colors. They start with the literal defaults below, and
    /// LoadColorsFromGuiElements overwrites them with the GuiElement colors.
    /// </summary>
    public static class ChromaColors
    {
        public static Corale.Colore.Core.Color EndlessSpaceBlue = new Corale.Colore.Core.Color(54, 185, 220);
        public static Corale.Colore.Core.Color Active = new Corale.Colore.Core.Color(255, 255, 255);
        public static Corale.Colore.Core.Color Available = new Corale.Colore.Core.Color(255, 255, 255);
        public static Corale.Colore.Core.Color Disabled = new Corale.Colore.Core.Color(0, 0, 0);

        private static readonly StaticString EndlessSpaceBlueColorName = "ChromaEndlessSpaceBlueColor";
        private static readonly StaticString ActiveColorName = "ChromaActiveColor";
        private static readonly StaticString AvailableColorName = "ChromaAvailableColor";
        private static readonly StaticString DisabledColorName = "ChromaDisabledColor";

        /// <summary>
        /// Must run after the GuiElement database is available. Until then, the hard-coded defaults
        /// stay in effect.
        /// </summary>
        public static void LoadColorsFromGuiElements()
        {
            EndlessSpaceBlue = GetChromaColorFromGuiElement(EndlessSpaceBlueColorName);
            Active = GetChromaColorFromGuiElement(ActiveColorName);
            Available = GetChromaColorFromGuiElement(AvailableColorName);
            Disabled = GetChromaColorFromGuiElement(DisabledColorName);
        }

        /// <summary>
        /// Reads the Unity color through GetColor and copies only its RGB channels into a Colore
        /// color.
        /// </summary>
        public static Corale.Colore.Core.Color GetChromaColorFromGuiElement(StaticString name)
        {
            Color guiColor = GetColor(name);
            return new Corale.Colore.Core.Color(guiColor.r, guiColor.g, guiColor.b);
        }
    }

    public enum ControlType
    {
        Checkbox,
        Droplist,
        Slider,
        Textfield,
        Custom
    }

    /// <summary>
    /// Selects how FormatAmount rounds. None leaves the value unrounded before formatting.
    /// </summary>
    public enum Rounding
    {
        Floor,
        Ceil,
        Round,
        None
    }

    /// <summary>
    /// Size names matched against the Size field of GuiElement icon definitions, as in
    /// TryGetSkinnedTexture and the GetTexture overloads.
    /// </summary>
    public static class ImageSize
    {
        public static StaticString Small = new StaticString("Small");

        public static StaticString SmallInverted = new StaticString("SmallInverted");

        public static StaticString SmallExtended = new StaticString("SmallExtended");

        public static StaticString Medium = new StaticString("Medium");

        public static StaticString MediumInverted = new StaticString("MediumInverted");

        public static StaticString MediumExtended = new StaticString("MediumExtended");

        public static StaticString Movie = new StaticString("Movie");

        public static StaticString Large = new StaticString("Large");

        public static StaticString Mood = new StaticString("Mood");

        public static StaticString Planetoid = new StaticString("Planetoid");

        public static StaticString Category = new StaticString("Category");

        public static StaticString Leader = new StaticString("Leader");

        public static StaticString LeaderPortrait = new StaticString("LeaderPortrait");

        public static StaticString AdvancedPlay = new StaticString("AdvancedPlay");

        public static StaticString Quest = new StaticString("Quest");

        public static StaticString Loading = new StaticString("Loading");
    }

    /// <summary>
    /// Names of movie variants, passed as StaticString keys.
    /// </summary>
    public static class MovieType
    {
        public static StaticString Default = new StaticString("Default");

        public static StaticString Intro = new StaticString("Intro");

        public static StaticString Outro = new StaticString("Outro");

        public static StaticString MetaplotLostBack = new StaticString("MetaplotLostBack");

        public static StaticString MetaplotLostNotBack = new StaticString("MetaplotLostNotBack");

        public static StaticString MetaplotLostBackSuccess = new StaticString("MetaplotLostBackSuccess");
    }

    /// <summary>
    /// Names of sound events, passed as StaticString keys.
    /// </summary>
    public static class SoundEvent
    {
        public static StaticString Outro = new StaticString("Outro");
    }
}
