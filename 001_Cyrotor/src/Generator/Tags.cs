/*
 * Holds tag names used across the generator as static readonly strings, each equal to its own
 * field name, so code can refer to a tag through a field instead of retyping its text.
 */
namespace Generator
{
  /// <summary>
  /// As static readonly fields rather than const, the values are read at run time from this
  /// assembly, and a misspelled field name fails to compile where a misspelled literal would not;
  /// tag matching still depends on the exact case-sensitive text.
  /// </summary>
  public static class Tags
  {
    public static readonly string ProtectedLink = "ProtectedLink";
    public static readonly string Reconnector = "Reconnector";
    public static readonly string Wormhole = "Wormhole";
    public static readonly string NodeTypeSpecialNode = "NodeTypeSpecialNode";
    public static readonly string NodeTypeStarSystem = "NodeTypeStarSystem";
    public static readonly string IsolatedNode = "IsolatedNode";
    public static readonly string QuestNode = "QuestNode";
    public static readonly string ConnectedNode = "ConnectedNode";
    public static readonly string HomePlanet = "HomePlanet";
    public static readonly string HomeSystem = "HomeSystem";
    public static readonly string BackupHomeSystem = "BackupHomeSystem";
    public static readonly string IsUniquePlanet = "IsUniquePlanet";
    public static readonly string SlotTypeAnomaly = "SlotTypeAnomaly";
    public static readonly string IsAnomaly = "IsAnomaly";
    public static readonly string IsDeposit = "IsDeposit";
    public static readonly string SlotTypeCuriosity = "SlotTypeCuriosity";
    public static readonly string NaturalWonder = "NaturalWonder";
    public static readonly string IsMajorFaction = "IsMajorFaction";
    public static readonly string MajorHomeSystem = "MajorHomeSystem";
    public static readonly string IsMinorFaction = "IsMinorFaction";
    public static readonly string MinorHomeSystem = "MinorHomeSystem";
    public static readonly string WorldAcademy = "WorldAcademy";
    public static readonly string Auriga = "Auriga";
    public static readonly string GenerationShapeForHomeSystem = "GenerationShapeForHomeSystem";
    public static readonly string HasWormhole = "HasWormhole";
    public static readonly string HasBackdoor = "HasBackdoor";
    public static readonly string GenerationShape = "GenerationShape";
    public static readonly string HiddenNode = "HiddenNode";
    public static readonly string Backdoor = "Backdoor";
    public static readonly string StartingNode = "StartingNode";
  }
}
