/*
 * Describes one diplomatic relation state as a data-table entry loaded from XML. Each entry holds
 * a named reference to a pressure-effect definition, which is resolved on demand, along with an
 * evaluation score, a list of ability changes and the automatic transitions that can move a
 * relation out of the state. The nested Names classes hold the known state names, grouped by the
 * kind of empire pair. The static value method turns major state names into ordering integers.
 */
using System;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using UnityEngine.Assertions;
using System.Xml.Serialization;
using Cyrotor;



public class DiplomaticRelationState : DatatableElement, IDiplomaticPressureEffectProvider
{
    /// <summary>
    /// Passed by reference to GetInstanceFromXmlReference in the DiplomaticPressureEffectDefinition
    /// getter, so the lookup can keep the resolved definition here between reads.
    /// </summary>
    private DiplomaticPressureEffectDefinition diplomaticPressureEffectDefinition;

    public DiplomaticRelationState()
    {
    }

    /// <summary>
    /// The XML holds only a named reference; code reads the definition object through the ignored
    /// DiplomaticPressureEffectDefinition property instead.
    /// </summary>
    [XmlElement(ElementName = "DiplomaticPressureEffectReference")]
    public XmlNamedReference XmlSerializableDiplomaticPressureEffectDefinition { get; set; }


    /// <summary>
    /// With DefaultValue 0, the XML serializer leaves the attribute out when the evaluation is
    /// exactly zero, and an absent attribute reads back as zero.
    /// </summary>
    [XmlAttribute(AttributeName = "StateEvaluation")]
    [DefaultValue(0f)]
    public float StateEvaluation { get; set; }


    [XmlIgnore]
    public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
    {
        get
        {
            return XmlNamedReference.GetInstanceFromXmlReference<DiplomaticPressureEffectDefinition>(this.XmlSerializableDiplomaticPressureEffectDefinition, ref this.diplomaticPressureEffectDefinition);
        }
    }

    /// <summary>
    /// Each repeated DiplomaticAbilityChange element becomes one array entry, in document order.
    /// </summary>
    [XmlElement(ElementName = "DiplomaticAbilityChange", Type = typeof(DiplomaticAbilityChange))]
    [DefaultValue(false)]
    public DiplomaticAbilityChange[] DiplomaticAbilityChanges { get; set; }


    /// <summary>
    /// The element name chooses the concrete subclass on load: TurnTransition builds a turns
    /// transition and PrerequisiteTransition builds a prerequisite transition, and both go into one
    /// array in document order.
    /// </summary>
    [XmlElement(ElementName = "TurnTransition", Type = typeof(DiplomaticRelationStateTurnsTransition))]
    [XmlElement(ElementName = "PrerequisiteTransition", Type = typeof(DiplomaticRelationStatePrerequisiteTransition))]
    public DiplomaticRelationStateTransition[] AutomaticTransitions { get; set; }


    /// <summary>
    /// True only for the major War and HotWar names and the minor War name, so major ColdWar and
    /// pirate Aggressive do not count as war.
    /// </summary>
    public bool IsWarState
    {
        get
        {
            return this.Name == Names.Major.War || this.Name == Names.Major.HotWar || this.Name == Names.Minor.War;
        }
    }


    /// <summary>
    /// Major names map to 0 through 7, with Unknown at 0 and Team at 7; for example, Truce gives 4
    /// and Peace gives 5. War (1) and HotWar (2) come before ColdWar (3). Major Dead and every
    /// Minor, Lesser and Pirate name fall through to -1.
    /// </summary>
    public static int GetDiplomaticRelationStateValue(Cyrotor.StaticString diplomaticRelationStateName)
    {
        if (diplomaticRelationStateName == Names.Major.Unknown)
        {
            return 0;
        }
        if (diplomaticRelationStateName == Names.Major.War)
        {
            return 1;
        }
        if (diplomaticRelationStateName == Names.Major.HotWar)
        {
            return 2;
        }
        if (diplomaticRelationStateName == Names.Major.ColdWar)
        {
            return 3;
        }
        if (diplomaticRelationStateName == Names.Major.Truce)
        {
            return 4;
        }
        if (diplomaticRelationStateName == Names.Major.Peace)
        {
            return 5;
        }
        if (diplomaticRelationStateName == Names.Major.Alliance)
        {
            return 6;
        }
        if (diplomaticRelationStateName == Names.Major.Team)
        {
            return 7;
        }
        return -1;
    }


    /// <summary>
    /// Converts the StaticString name to a plain string, so logs and debug views show the state
    /// name.
    /// </summary>
    public override string ToString()
    {
        return (string)Name;
    }


    /// <summary>
    /// Constant state names, compared by equality with a state's Name; only the Major group is
    /// ranked by GetDiplomaticRelationStateValue.
    /// </summary>
    public static class Names
    {
        public static class Major
        {
            public static readonly Cyrotor.StaticString Unknown = (Cyrotor.StaticString)"DiplomaticRelationStateUnknown";

            public static readonly Cyrotor.StaticString Dead = (Cyrotor.StaticString)"DiplomaticRelationStateDead";

            public static readonly Cyrotor.StaticString War = (Cyrotor.StaticString)"DiplomaticRelationStateWar";

            public static readonly Cyrotor.StaticString HotWar = (Cyrotor.StaticString)"DiplomaticRelationStateHotWar";

            public static readonly Cyrotor.StaticString Truce = (Cyrotor.StaticString)"DiplomaticRelationStateTruce";

            public static readonly Cyrotor.StaticString ColdWar = (Cyrotor.StaticString)"DiplomaticRelationStateColdWar";

            public static readonly Cyrotor.StaticString Peace = (Cyrotor.StaticString)"DiplomaticRelationStatePeace";

            public static readonly Cyrotor.StaticString Alliance = (Cyrotor.StaticString)"DiplomaticRelationStateAlliance";

            public static readonly Cyrotor.StaticString Team = (Cyrotor.StaticString)"DiplomaticRelationStateTeam";
        }


        /// <summary>
        /// Names for relations held with minor empires; IsWarState checks only the War entry of
        /// this group.
        /// </summary>
        public static class Minor
        {
            public static readonly Cyrotor.StaticString Unknown = (Cyrotor.StaticString)"DiplomaticRelationStateMinorUnknown";

            public static readonly Cyrotor.StaticString Dead = (Cyrotor.StaticString)"DiplomaticRelationStateMinorDead";

            public static readonly Cyrotor.StaticString Neutral = (Cyrotor.StaticString)"DiplomaticRelationStateMinorNeutral";

            public static readonly Cyrotor.StaticString Cordial = (Cyrotor.StaticString)"DiplomaticRelationStateMinorCordial";

            public static readonly Cyrotor.StaticString Amicable = (Cyrotor.StaticString)"DiplomaticRelationStateMinorAmicable";

            public static readonly Cyrotor.StaticString Friendly = (Cyrotor.StaticString)"DiplomaticRelationStateMinorFriendly";

            public static readonly Cyrotor.StaticString Brainwashed = (Cyrotor.StaticString)"DiplomaticRelationStateMinorAdvancedBrainwashed";

            public static readonly Cyrotor.StaticString Integrated = (Cyrotor.StaticString)"DiplomaticRelationStateMinorIntegrated";

            public static readonly Cyrotor.StaticString War = (Cyrotor.StaticString)"DiplomaticRelationStateMinorAdvancedWar";

            public static readonly Cyrotor.StaticString OtherMinor = (Cyrotor.StaticString)"DiplomaticRelationStateMinorWithMinor";
        }


        /// <summary>
        /// The Lesser group has only one state name.
        /// </summary>
        public static class Lesser
        {
            public static readonly Cyrotor.StaticString Default = (Cyrotor.StaticString)"DiplomaticRelationStateLesserDefault";
        }


        /// <summary>
        /// Names for relations that involve pirates; none of them counts as a war state in
        /// IsWarState.
        /// </summary>
        public static class Pirate
        {
            public static readonly Cyrotor.StaticString Aggressive = (Cyrotor.StaticString)"DiplomaticRelationStatePirateAggressive";

            public static readonly Cyrotor.StaticString Neutral = (Cyrotor.StaticString)"DiplomaticRelationStatePirateNeutral";

            public static readonly Cyrotor.StaticString Cordial = (Cyrotor.StaticString)"DiplomaticRelationStatePirateCordial";

            public static readonly Cyrotor.StaticString BestFriend = (Cyrotor.StaticString)"DiplomaticRelationStatePirateBestFriend";

            public static readonly Cyrotor.StaticString Peace = (Cyrotor.StaticString)"DiplomaticRelationStatePiratePeace";

            public static readonly Cyrotor.StaticString WithMajor = (Cyrotor.StaticString)"DiplomaticRelationStatePirateWithMajor";

            public static readonly Cyrotor.StaticString WithMinor = (Cyrotor.StaticString)"DiplomaticRelationStatePirateWithMinor";
        }
    }
}
