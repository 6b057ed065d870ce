/*
 * Shared StaticString flag names passed to prerequisite checks; Construction passes Cancel when it
 * decides whether a queued job must be dropped.
 */
using Cyrotor;

/// <summary>
/// Defines some commonly used <see cref="ConstructionFlags"/>.
/// </summary>
public static class ConstructionFlags
{
    public static StaticString Discard = "Discard";
    public static StaticString DoNotCheckQueue = "DoNotCheckQueue";
    public static StaticString Prerequisite = "Prerequisite";
    public static StaticString Technology = "Technology";
    public static StaticString Faction = "Faction";
    public static StaticString UnlockAvailability = "UnlockAvailability";
    public static StaticString AIEconomicRatio = "AIEconomicRatio";
    public static StaticString TechnologyLinkAvailability = "TechnologyLinkAvailability";
    public static StaticString Cancel = "Cancel";
    public static StaticString DiplomaticTradable = "DiplomaticTradable";
    public static StaticString DiplomaticTradableForEmpireWhichReceives = "DiplomaticTradableForEmpireWhichReceives";
    public static StaticString DiplomaticTradableForEmpireWhichProvides = "DiplomaticTradableForEmpireWhichProvides";

    /// <summary>
    /// Ready-made string arrays for callers that pass several flags at once; EnqueuePrerequisites
    /// pairs Prerequisite with an Enqueue flag that has no StaticString field of its own here.
    /// </summary>
    public static string[] PrerequisiteAsArray = new string[] { "Prerequisite" };
    public static string[] EnqueuePrerequisites = new string[] { "Prerequisite", "Enqueue" };
    public static string[] DiscardAsArray = new string[] { "Discard" };
}
