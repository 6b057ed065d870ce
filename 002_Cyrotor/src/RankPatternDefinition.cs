/*
 * Describes a rank pattern read from XML as prerequisites plus named rank references. Ranks
 * resolves those references into RankDefinition instances through XmlNamedReference, and
 * GetAvailableRanks yields those whose level check accepts a given level.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

[XmlRoot("RankPattern")]
[XmlType("RankPattern")]
public class RankPatternDefinition : DatatableElement, IPrerequisiteProvider
{
    private RankDefinition[] rankDefinitions;

    [XmlElement(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
    [XmlElement(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
    public virtual Prerequisite[] Prerequisites { get; set; }

    [XmlIgnore]
    public RankDefinition[] Ranks => XmlNamedReference.GetInstancesFromXmlReferences(RankReferences, ref rankDefinitions);

    [XmlElement(ElementName = "RankReference", Type = typeof(XmlNamedReference))]
    public virtual XmlNamedReference[] RankReferences { get; set; }

    /// <summary>
    /// With no prerequisites this passes even for a null context. Otherwise a null context fails,
    /// and every prerequisite must pass, stopping at the first failure.
    /// </summary>
    public bool CheckPrerequisites(PrerequisiteContext context)
    {
        if (Prerequisites == null)
        {
            return true;
        }
        if (context == null)
        {
            return false;
        }
        for (int i = 0; i < Prerequisites.Length; i++)
        {
            if (!Prerequisites[i].Check(context))
            {
                return false;
            }
        }
        return true;
    }

    public IEnumerable<RankDefinition> GetAvailableRanks(int level)
    {
        // Yields nothing when Ranks is null.
        if (Ranks != null)
        {
            for (int i = 0; i < Ranks.Length; i++)
            {
                if (Ranks[i].IsLevelValid(level))
                {
                    yield return Ranks[i];
                }
            }
        }
    }
}
