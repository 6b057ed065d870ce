/*
 * Describes one politics as a datatable entry read from XML and links it to the simulation.
 * XML-facing properties hold raw references to descriptors, laws and the opposed, left and right
 * politics. The matching non-XML properties resolve each reference on first use and keep it in the
 * private fields at the end of the class. BindSimulation and UnbindSimulation add and remove
 * descriptors on a simulation object, while the law helpers scan the resolved law list.
 * PoliticsDefinitionExtension uses the opposed, left and right links to name the relation between
 * two politics and to count the steps between them along the left or right chain.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class PoliticsDefinition : DatatableElement, IPrerequisiteProvider, IDescriptorEffectProvider, ISimulationBindable
{
    public static readonly StaticString NeutralPolitics = (StaticString)"Politics00";

    /// <summary>
    /// UnbindSimulation removes descriptors by this class, so every descriptor of this class on the
    /// context goes, not only the ones this politics added.
    /// </summary>
    private static readonly StaticString ReadOnlyDefaultClass = (StaticString)"Politics";

    [XmlAttribute("IsNeutral")]
    [DefaultValue(false)]
    public bool IsNeutral { get; set; }

    [XmlIgnore]
    public StaticString DefaultClass { get { return PoliticsDefinition.ReadOnlyDefaultClass; } }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors { get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); } }

    /// <summary>
    /// Resolved the same way as Descriptors, using the lawDefinitions field.
    /// </summary>
    public LawDefinition[] LawDefinitions { get { return LawDefinitionReference.GetLawDefinitionsFromXmlReferences(this.XmlSerializableLawDefinitionReferences, ref this.lawDefinitions); } }

    /// <summary>
    /// XML supplies only these three named references. OpposedPoliticsDefinition,
    /// LeftPoliticsDefinition and RightPoliticsDefinition resolve them through XmlNamedReference,
    /// passing the matching private field by ref.
    /// </summary>
    [XmlElement("OpposedPolitics")]
    public XmlNamedReference XmlSerializableOpposedPoliticsDefinition { get; set; }

    [XmlElement("LeftPolitics")]
    public XmlNamedReference XmlSerializableLeftPoliticsDefinition { get; set; }

    [XmlElement("RightPolitics")]
    public XmlNamedReference XmlSerializableRightPoliticsDefinition { get; set; }

    public PoliticsDefinition OpposedPoliticsDefinition
    {
        get
        {
            return XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableOpposedPoliticsDefinition, ref this.opposedPoliticsDefinition);
        }
    }

    public PoliticsDefinition LeftPoliticsDefinition
    {
        get
        {
            return XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableLeftPoliticsDefinition, ref this.leftPoliticsDefinition);
        }
    }

    public PoliticsDefinition RightPoliticsDefinition
    {
        get
        {
            return XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableRightPoliticsDefinition, ref this.rightPoliticsDefinition);
        }
    }

    /// <summary>
    /// Population-side effects of this politics, with their own descriptor class and trend property
    /// name. See the nested PoliticsPopulationModifier.
    /// </summary>
    [XmlElement(Type = typeof(PoliticsPopulationModifier), ElementName = "PopulationModifier")]
    public PoliticsPopulationModifier PopulationModifier
    {
        get;
        set;
    }

    /// <summary>
    /// The two XmlElement attributes let the array hold either prerequisite type, chosen by element
    /// name.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] Prerequisites
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(LawDefinitionReference), ElementName = "LawDefinitionReference")]
    public LawDefinitionReference[] XmlSerializableLawDefinitionReferences { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    public StaticString ExperiencePropertyName
    {
        get
        {
            // The name comes from formatting the senate experience-score pattern with this
            // politics' Name. It is rebuilt only while the cache is null or empty.
            if (StaticString.IsNullOrEmpty(this.experiencePropertyNameCache))
            {
                this.experiencePropertyNameCache = (StaticString)string.Format(SimulationProperties.Senate.PoliticsExperienceScore, this.Name);
            }
            return this.experiencePropertyNameCache;
        }
    }

    public void BindSimulation(SimulationObjectWrapper context, bool autoUnbind = false)
    {
        // Clears descriptors of DefaultClass before adding, which matters when the same context is
        // bound again.
        if (autoUnbind)
        {
            this.UnbindSimulation(context);
        }
        for (var i = 0; i < this.Descriptors.Length; i++)
        {
            context.AddDescriptor(this.Descriptors[i], false);
        }
        // The context is refreshed once, after all descriptors have been added.
        context.Refresh(false);
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }

    public void UnbindSimulation(SimulationObjectWrapper context)
    {
        context.RemoveDescriptorByType(this.DefaultClass);
        context.Refresh(false);
    }

    /// <summary>
    /// Yields lazily, so LawDefinitions is resolved when enumeration starts rather than at call
    /// time. Order follows the law array.
    /// </summary>
    public IEnumerable<LawDefinition> FindForcedLaws()
    {
        for (var i = 0; i < this.LawDefinitions.Length; i++)
        {
            if (this.LawDefinitions[i].IsForced)
            {
                yield return this.LawDefinitions[i];
            }
        }
    }

    /// <summary>
    /// Takes the highest experience score any law requires, starting from float.MinValue so that
    /// any real requirement replaces it. For example, laws needing 12 and 30 give 30. The value
    /// passes through ToInt before it is returned as a float.
    /// </summary>
    public float FindMaximumPoliticsExperienceScore()
    {
        var maximumScore = float.MinValue;
        for (int i = 0; i < this.LawDefinitions.Length; i++)
        {
            var requiredScore = this.LawDefinitions[i].FindPoliticsExperienceScoreRequired();
            if (maximumScore < requiredScore)
            {
                maximumScore = requiredScore;
            }
        }
        return maximumScore.ToInt();
    }

    public override string ToString()
    {
        return (string)this.Name;
    }

    public static class Tags
    {
        public static readonly StaticString Available = (StaticString)"Available";

        public static readonly StaticString Prerequisite = (StaticString)"Prerequisite";
    }
    /// <summary>
    /// Population modifier nested in a politics entry. Its descriptors use the
    /// ClassPopulationStarSystem class and are resolved lazily like the outer ones.
    /// </summary>
    public class PoliticsPopulationModifier : IDescriptorEffectProvider
    {
        public StaticString DefaultClass
        {
            get
            {
                return (StaticString)"ClassPopulationStarSystem";
            }
        }

        [XmlIgnore]
        public SimulationDescriptor[] Descriptors
        {
            get
            {
                return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableMainPoliticsDescriptorReferences, ref this.descriptors);
            }
        }

        [XmlIgnore]
        public StaticString TrendPropertyName { get; private set; }

        [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "MainPoliticsDescriptorReference")]
        public SimulationDescriptorReference[] XmlSerializableMainPoliticsDescriptorReferences { get; set; }

        /// <summary>
        /// XML proxy for TrendPropertyName: the string read from XML becomes a StaticString on set
        /// and turns back into a string on get.
        /// </summary>
        [XmlElement("TrendPropertyName")]
        public string XmlSerializableTrendPropertyName
        {
            get
            {
                return (string)this.TrendPropertyName;
            }
            set
            {
                this.TrendPropertyName = (StaticString)value;
            }
        }

        /// <summary>
        /// Deferred iterator: Descriptors is read when enumeration starts and again on each step.
        /// </summary>
        public IEnumerable<SimulationDescriptor> GetDescriptors()
        {
            for (var i = 0; i < this.Descriptors.Length; i++)
            {
                yield return this.Descriptors[i];
            }
        }

        private SimulationDescriptor[] descriptors;
    }
    /// <summary>
    /// Hold the lazily resolved values of the properties above. They stay null or default until
    /// their property is first read.
    /// </summary>
    private SimulationDescriptor[] descriptors = null;
    private LawDefinition[] lawDefinitions = null;
    private PoliticsDefinition opposedPoliticsDefinition;
    private PoliticsDefinition leftPoliticsDefinition;
    private PoliticsDefinition rightPoliticsDefinition;
    private StaticString experiencePropertyNameCache;
}
public static class PoliticsDefinitionExtension
{
    /// <summary>
    /// Maps a relation to the linked politics, and Self returns the argument itself. Unset and
    /// Unrelated name no single politics and throw ArgumentException. Any other undefined enum
    /// value throws ArgumentOutOfRangeException.
    /// </summary>
    public static PoliticsDefinition GetRelatedPolitics(this PoliticsDefinition politics, PoliticalRelation relation)
    {
        switch (relation)
        {
            case PoliticalRelation.Self:
                return politics;
            case PoliticalRelation.Opposed:
                return politics.OpposedPoliticsDefinition;
            case PoliticalRelation.Left:
                return politics.LeftPoliticsDefinition;
            case PoliticalRelation.Right:
                return politics.RightPoliticsDefinition;
            case PoliticalRelation.Unset:
            case PoliticalRelation.Unrelated:
                throw new System.ArgumentException(relation.ToString(), "relation");
            default:
                throw new System.ArgumentOutOfRangeException("relation", relation, null);
        }
    }

    /// <summary>
    /// Counts steps along the Left or Right links from politics to otherPolitics, with the direct
    /// neighbour at 0, and Self returns 0 without looking at otherPolitics. Trace with Right links
    /// A-&gt;B-&gt;C-&gt;A: from A to B gives 0. To reach C, B is not C, so the loop counts 1 and
    /// finds that B.Right is C, giving 1. For an entry not on the ring, the walk comes back to A
    /// and the method returns int.MaxValue.
    /// </summary>
    public static int GetRelatedPoliticsDistance(this PoliticsDefinition politics, PoliticsDefinition otherPolitics, PoliticalRelation relation)
    {
        switch (relation)
        {
            case PoliticalRelation.Self:
                return 0;
            case PoliticalRelation.Left:
            case PoliticalRelation.Right:
                var distance = 0;
                var found = false;
                var relatedPoliticsDefinition = politics.GetRelatedPolitics(relation);
                if (relatedPoliticsDefinition == otherPolitics)
                {
                    return distance;
                }
                // The loop ends after one full turn around a closed ring of links.
                while (relatedPoliticsDefinition != politics)
                {
                    distance++;
                    if (relatedPoliticsDefinition.GetRelatedPolitics(relation) == otherPolitics)
                    {
                        found = true;
                        break;
                    }
                    relatedPoliticsDefinition = relatedPoliticsDefinition.GetRelatedPolitics(relation);
                }
                if (!found)
                {
                    return int.MaxValue;
                }
                return distance;
            case PoliticalRelation.Opposed:
                throw new System.NotImplementedException(relation.ToString());
            case PoliticalRelation.Unset:
            case PoliticalRelation.Unrelated:
                throw new System.ArgumentException(relation.ToString(), "relation");
            default:
                throw new System.ArgumentOutOfRangeException("relation", relation, null);
        }
    }

    /// <summary>
    /// True only when GetPoliticalRelation gives exactly the requested relation. Asking for
    /// Unrelated returns true for politics with no link at all.
    /// </summary>
    public static bool CheckRelation(this PoliticsDefinition politics, PoliticsDefinition otherPolitics, PoliticalRelation relation)
    {
        if (otherPolitics == null)
        {
            throw new System.ArgumentNullException("otherPolitics");
        }
        return politics.GetPoliticalRelation(otherPolitics) == relation;
    }

    /// <summary>
    /// Checks in a fixed order (self, opposed, left, right) using ==, so a politics linked in more
    /// than one way gets the earliest match. With no match the result is Unrelated. A null
    /// otherPolitics throws before any comparison.
    /// </summary>
    public static PoliticalRelation GetPoliticalRelation(this PoliticsDefinition politics, PoliticsDefinition otherPolitics)
    {
        if (otherPolitics == null)
        {
            throw new System.ArgumentNullException("otherPolitics");
        }
        if (politics == otherPolitics)
        {
            return PoliticalRelation.Self;
        }
        if (politics.OpposedPoliticsDefinition == otherPolitics)
        {
            return PoliticalRelation.Opposed;
        }
        if (politics.LeftPoliticsDefinition == otherPolitics)
        {
            return PoliticalRelation.Left;
        }
        if (politics.RightPoliticsDefinition == otherPolitics)
        {
            return PoliticalRelation.Right;
        }
        return PoliticalRelation.Unrelated;
    }
}
