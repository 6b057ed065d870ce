/*
 * Describes game modifiers read through XML serialization. Each modifier holds descriptor types to
 * remove and groups of effects, and each group is filtered by personality references, player type
 * and prerequisites. Static helpers build the reference names that tie modifiers to game
 * difficulty, game speed, minor faction difficulty and faction affinity.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

public class GameModifierDefinition : DatatableElement
{
    public GameModifierDefinition()
    {
    }

    [XmlElement("DescriptorTypeToRemove")]
    public string[] DescriptorTypesToRemove { get; set; }

    [XmlElement("Effects")]
    public Effects[] EffectsList { get; set; }

    /// <summary>
    /// Prefixes the value's text, so a difficulty whose text is Hard gives GameDifficultyHard. The
    /// speed and minor faction helpers follow the same pattern, each with its own prefix.
    /// </summary>
    public static string GetGameDifficultyReference(StaticString gameDifficulty)
    {
        return string.Format("GameDifficulty{0}", gameDifficulty);
    }

    public static string GetGameSpeedReference(StaticString gameSpeed)
    {
        return string.Format("GameSpeed{0}", gameSpeed);
    }

    public static string GetMinorFactionDifficultyReference(StaticString minorFactionDifficulty)
    {
        return string.Format("MinorFactionDifficulty{0}", minorFactionDifficulty);
    }

    public static string GetFactionAffinityReference()
    {
        return "PersonalityAffinity";
    }

    public class Effects
    {
        /// <summary>
        /// Passed by ref to the resolver on every SimulationDescriptors read, so the resolver can
        /// store the resolved array here.
        /// </summary>
        private Cyrotor.Unity.Simulation.SimulationDescriptor[] simulationDescriptors;

        public Effects()
        {
        }

        [XmlElement(Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference), ElementName = "PersonalityReference")]
        public Cyrotor.Unity.Xml.XmlNamedReference[] PersonalityReferences { get; set; }

        /// <summary>
        /// Unset is declared as the XML default, so the serializer omits the attribute when no
        /// player type filter is set.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(PlayerType.Unset)]
        public PlayerType PlayerTypeFilter { get; set; }

        /// <summary>
        /// Each element name maps to its own prerequisite subclass, so both kinds can be mixed in
        /// one array.
        /// </summary>
        [XmlElement(Type = typeof(Cyrotor.Unity.Framework.PathPrerequisite), ElementName = "PathPrerequisite")]
        [XmlElement(Type = typeof(Cyrotor.Unity.Framework.InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
        public Cyrotor.Unity.Framework.Prerequisite[] Prerequisites { get; set; }

        [XmlElement(Type=typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference), ElementName="SimulationDescriptorReference")]
        public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

        public Cyrotor.Unity.Simulation.SimulationDescriptor[] SimulationDescriptors
        {
            get
            {
                return Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref simulationDescriptors);
            }
        }
    }
}
