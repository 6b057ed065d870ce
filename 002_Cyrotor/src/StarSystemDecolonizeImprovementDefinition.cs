/*
 * Defines a star system improvement for decolonizing, with its own category and default class. An
 * entity action definition is read from XML as a named reference and resolved through
 * XmlNamedReference into a cached private field when the property is read. Resource provider
 * definitions come from Resource elements. Fast forwarding is always disallowed.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class StarSystemDecolonizeImprovementDefinition : StarSystemImprovementDefinition
{
	public StarSystemDecolonizeImprovementDefinition()
	{
		base.Category = StarSystemDecolonizeImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = StarSystemDecolonizeImprovementDefinition.ReadOnlyDefaultClass;
	}
	[XmlElement("EntityActionDefinitionReference")]
	public XmlNamedReference EntityActionDefinitionReference { get; set; }
	[XmlIgnore]
	public EntityActionDefinition EntityActionDefinition
	{
		get
		{
			return XmlNamedReference.GetInstanceFromXmlReference<EntityActionDefinition>(this.EntityActionDefinitionReference, ref this.entityActionDefinition);
		}
	}
	[XmlElement(Type = typeof(ResourceProviderDefinition), ElementName = "Resource")]
	public ResourceProviderDefinition[] Resources { get; set; }
	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
	public static readonly string ReadOnlyCategory = "CategoryStarSystemDecolonizeImprovement";
	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";
	private EntityActionDefinition entityActionDefinition;
}
