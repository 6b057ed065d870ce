/*
 * Defines a planet improvement that sets its category and default class in the constructor and
 * points, through an XML named reference, to an EntityActionDefinition that is resolved when the
 * property is read.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class PlanetActionImprovementDefinition : PlanetImprovementDefinition
{
    #region readonly fields

    public static readonly string ReadOnlyCategory = "PlanetActionImprovement";
    public static readonly string ReadOnlyDefaultClass = "ClassPlanet";

    #endregion

    private EntityActionDefinition entityActionDefinition;

    public PlanetActionImprovementDefinition() 
    {
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
    }

    [XmlElement("EntityActionDefinitionReference")]
    public XmlNamedReference EntityActionDefinitionReference { get; set; }

    [XmlIgnore]
    public EntityActionDefinition EntityActionDefinition
    {
        get
        {
            // The backing field is passed by ref so the resolved instance can be kept in it
            // between reads.
            return XmlNamedReference.GetInstanceFromXmlReference<EntityActionDefinition>(this.EntityActionDefinitionReference, ref this.entityActionDefinition);
        }
    }
}
