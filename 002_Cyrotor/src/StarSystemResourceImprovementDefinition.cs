/*
 * Defines a star system improvement providing the resources listed in Resource XML elements, with
 * its own category and default class, and with fast forwarding always disallowed. After
 * deserialization, a null Resources array is logged as an error naming the type and the element.
 */
using System.Xml.Serialization;

public class StarSystemResourceImprovementDefinition : StarSystemImprovementDefinition
{
	public StarSystemResourceImprovementDefinition()
	{
		base.Category = StarSystemResourceImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = StarSystemResourceImprovementDefinition.ReadOnlyDefaultClass;
	}
	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
	[XmlElement(Type = typeof(ResourceProviderDefinition), ElementName = "Resource")]
	public ResourceProviderDefinition[] Resources { get; set; }
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.Resources == null)
		{
			Data.LogError("{0} {1} has no Resources.", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}
	public static readonly string ReadOnlyCategory = "CategoryStarSystemResourceImprovement";
	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";
}
