/*
 * XML-loaded definition of a diplomatic ability, with element and type name "DiplomaticAbility".
 * It holds two arrays of simulation descriptor references and a named reference to a diplomatic
 * pressure effect definition. XmlSerializer fills the raw reference properties. The XmlIgnore'd
 * properties resolve them on access into SimulationDescriptor arrays and a
 * DiplomaticPressureEffectDefinition, passing private backing fields by ref to the resolving
 * helpers. AttackArmies and the nested Names class supply StaticString constants whose text equals
 * their field names.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

[XmlRoot("DiplomaticAbility"), XmlType("DiplomaticAbility")]
public class DiplomaticAbilityDefinition : DatatableElement, IDiplomaticPressureEffectProvider
{
    /// <summary>
    /// Declared outside Names, unlike the other constants; like them, its text equals its field
    /// name.
    /// </summary>
    public static readonly StaticString AttackArmies = "AttackArmies";

    /// <summary>
    /// Backing field for Descriptors. The getter passes it by ref to
    /// GetSimulationDescriptorsFromXmlReferences, which can store the resolved array here.
    /// </summary>
    private SimulationDescriptor[] descriptors;

    /// <summary>
    /// Backing field for DiplomaticEmpireDescriptors, passed by ref in the same way as descriptors.
    /// </summary>
    private SimulationDescriptor[] diplomaticEmpireDescriptors;

    /// <summary>
    /// Backing field for DiplomaticPressureEffectDefinition, passed by ref to
    /// XmlNamedReference.GetInstanceFromXmlReference.
    /// </summary>
    private DiplomaticPressureEffectDefinition diplomaticPressureEffectDefinition;

    public DiplomaticAbilityDefinition()
    {
    }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        // There is no ?? check in front of the helper here, unlike in
        // DiplomaticPressureEffectDefinition, so the helper is called on every access and any
        // reuse of the stored array is up to the helper.
        get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors); }
    }

    [XmlIgnore]
    public SimulationDescriptor[] DiplomaticEmpireDescriptors
    {
        // Resolved from the DiplomaticEmpireSimulationDescriptorReference elements, kept apart
        // from Descriptors, which comes from the SimulationDescriptorReference elements.
        get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.DiplomaticEmpireSimulationDescriptorReferences, ref this.diplomaticEmpireDescriptors); }
    }

    /// <summary>
    /// With DefaultValue(false), XmlSerializer omits the attribute when the value is false, and a
    /// missing attribute leaves the bool at false.
    /// </summary>
    [XmlAttribute("NotifyVisibilityHasChanged"), DefaultValue(false)]
    public bool NotifyVisibilityHasChanged { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "DiplomaticEmpireSimulationDescriptorReference")]
    public SimulationDescriptorReference[] DiplomaticEmpireSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// Holds only the reference read from the DiplomaticPressureEffectReference element; the getter
    /// below turns it into the definition instance.
    /// </summary>
    [XmlElement("DiplomaticPressureEffectReference")]
    public XmlNamedReference XmlSerializableDiplomaticPressureEffectDefinition { get; set; }

    [XmlIgnore]
    public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
    {
        get { return XmlNamedReference.GetInstanceFromXmlReference<DiplomaticPressureEffectDefinition>(this.XmlSerializableDiplomaticPressureEffectDefinition, ref this.diplomaticPressureEffectDefinition); }
    }

    /// <summary>
    /// Each StaticString here has text equal to its field name. As static readonly fields, they are
    /// created once, when the class is first used.
    /// </summary>
    public static class Names
    {
        public static readonly StaticString Unknown = "Unknown";

        public static readonly StaticString Truce = "Truce";

        public static readonly StaticString ColdWar = "ColdWar";

        public static readonly StaticString War = "War";

        public static readonly StaticString Peace = "Peace";

        public static readonly StaticString Alliance = "Alliance";

        public static readonly StaticString IsKnown = "IsKnown";

        public static readonly StaticString FriendlyInfluence = "FriendlyInfluence";

        public static readonly StaticString HostileInfluence = "HostileInfluence";

        public static readonly StaticString NeutralInfluence = "NeutralInfluence";

        public static readonly StaticString UnitRecovery = "UnitRecovery";

        public static readonly StaticString SharedEmpireTraits = "SharedEmpireTraits";

        public static readonly StaticString Migration = "Migration";

        public static readonly StaticString OpenBorders = "OpenBorders";

        public static readonly StaticString AttackOwnedFleets = "AttackOwnedFleets";

        public static readonly StaticString AttackInfluencedFleets = "AttackInfluencedFleets";

        public static readonly StaticString ProtectFleetsUnderInfluence = "ProtectFleetsUnderInfluence";

        public static readonly StaticString AttackOwnedSystems = "AttackOwnedSystems";

        public static readonly StaticString AttackInfluencedSystems = "AttackInfluencedSystems";

        public static readonly StaticString SiegeOwnedSystems = "SiegeOwnedSystems";

        public static readonly StaticString SiegeInfluencedSystems = "SiegeInfluencedSystems";

        public static readonly StaticString GuardProtect = "GuardProtect";

        public static readonly StaticString GuardBlockade = "GuardBlockade";

        public static readonly StaticString CanIntercept = "CanIntercept";

        public static readonly StaticString RaidSystem = "RaidSystem";

        public static readonly StaticString DropLootOnSystem = "DropLootOnSystem";

        public static readonly StaticString MapSharing = "MapSharing";

        public static readonly StaticString VisionSharing = "VisionSharing";

        public static readonly StaticString ScienceAgreement = "ScienceAgreement";

        public static readonly StaticString WarExhaustCompensation = "WarExhaustCompensation";

        public static readonly StaticString BreakDiplomaticTributes = "BreakDiplomaticTributes";

        public static readonly StaticString ShareScience = "ShareScience";

        public static readonly StaticString ShareTradingRouteBranches = "ShareTradingRouteBranches";

        public static readonly StaticString RelayTradingRoutes = "RelayTradingRoutes";

        public static readonly StaticString BlockTradingRoutes = "BlockTradingRoutes";

        public static readonly StaticString NullifyRelationPointTrend = "NullifyRelationPointTrend";

        public static readonly StaticString WelcomeFleetsAfterRetreat = "WelcomeFleetsAfterRetreat";

        public static readonly StaticString BlockOutpostBuyout = "BlockOutpostBuyout";

        public static readonly StaticString CaptureSystemsWithInfluence = "CaptureSystemsWithInfluence";

        public static readonly StaticString CanDestroyOwnedPlanets = "CanDestroyOwnedPlanets";

        public static readonly StaticString CanDestroyInfluencedPlanets = "CanDestroyInfluencedPlanets";

        public static readonly StaticString CanRootStarSystems = "CanRootStarSystems";

        public static readonly StaticString AllowFactionPacts = "AllowFactionPacts";

        public static readonly StaticString FactionPact = "FactionPact";

        public static readonly StaticString CanRenounceAlliance = "CanRenounceAlliance";

        public static readonly StaticString SharePortals = "SharePortals";

        public static readonly StaticString SharePortalsEvenWithoutTrait = "SharePortalsEvenWithoutTrait";

        public static readonly StaticString PirateMarksProtection = "PirateMarksProtection";

        public static readonly StaticString ColonizeHuntingGrounds = "ColonizeHuntingGrounds";
    }
}
