/*
 * Defines the constructible element for planet improvements. The constructor sets its category and
 * default class from the static values, it reports one additional GUID, and it replaces the
 * ignored context tags with one shared set holding the planet and colonized-planet classes.
 */
using Cyrotor;

public class PlanetImprovementDefinition : IndustryConstructibleElement
{
	public PlanetImprovementDefinition()
	{
		base.Category = PlanetImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = PlanetImprovementDefinition.ReadOnlyDefaultClass;
	}
	public override Tags IgnoreContextTags
	{
		get
		{
			return PlanetImprovementDefinition.ReadOnlyIgnoreContextTags;
		}
	}
	public override int AdditionalGUIDsCount
	{
		get
		{
			return 1;
		}
	}
	public static readonly string ReadOnlyCategory = "CategoryPlanetImprovement";
	public static readonly StaticString ResourceExtractorSubCategory = "PlanetImprovementResourceExtractor";
	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";
	public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[]
	{
		"ClassPlanet",
		"ClassColonizedPlanet"
	});
}
