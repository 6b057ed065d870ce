/*
 * Supplies one number to a technology helper calculation by reading a single precomputed figure
 * from a TechnologyHelperOperationContext, picked by the Property attribute. Most choices return a
 * context field unchanged. The two "Has" choices turn one slot of an empire resource flag array
 * into 1 or 0. PostDeserialization should run after the XML load so that a bad ResourceIndex is
 * reported once, by definition name, and not found only later at lookup time.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

public class TechnologyHelperOperationRefinedProperty : TechnologyHelperOperationItem
{
	/// <summary>
	/// Each member selects one context value in GetValue; HasStrategic and HasLuxury also depend on
	/// ResourceIndex.
	/// </summary>
	public enum PropertyType
	{
		HighestTechnologyTurns,
		AveragePopulationTurns,
		AverageImprovementsTurns,
		AverageHappiness,
		AverageFullness,
		ProportionalTurns,
		AverageAvailableStarSystemImprovementsCount,
		HasStrategic,
		HasLuxury
	}

	[XmlAttribute]
	public TechnologyHelperOperationRefinedProperty.PropertyType Property
	{
		get;
		set;
	}

	/// <summary>
	/// ResourceIndex counts from 1 and is read only by the two "Has" properties; the default of 0
	/// is out of range for both.
	/// </summary>
	[XmlAttribute]
	[DefaultValue(0)]
	public int ResourceIndex
	{
		get;
		set;
	}

	/// <summary>
	/// A raw enum value outside the listed members falls past the switch and throws, so adding a
	/// member means adding a case here.
	/// </summary>
	public override float GetValue(TechnologyHelperOperationContext context)
	{
		switch (this.Property)
		{
		case TechnologyHelperOperationRefinedProperty.PropertyType.HighestTechnologyTurns:
			return context.HighestTechnologyTurns;
		case TechnologyHelperOperationRefinedProperty.PropertyType.AveragePopulationTurns:
			return context.AveragePopulationTurns;
		case TechnologyHelperOperationRefinedProperty.PropertyType.AverageImprovementsTurns:
			return context.AverageImprovementsTurns;
		case TechnologyHelperOperationRefinedProperty.PropertyType.AverageHappiness:
			return context.AverageSystemHappiness;
		case TechnologyHelperOperationRefinedProperty.PropertyType.AverageFullness:
			return context.AverageSystemFullness;
		case TechnologyHelperOperationRefinedProperty.PropertyType.ProportionalTurns:
			return context.ProportionalTurns;
		case TechnologyHelperOperationRefinedProperty.PropertyType.AverageAvailableStarSystemImprovementsCount:
			return context.AverageAvailableStarSystemImprovementCount;
		case TechnologyHelperOperationRefinedProperty.PropertyType.HasStrategic:
			// The index is shifted down by one, so ResourceIndex 3 reads element 2 and yields 1f
			// if that strategic resource is produced, otherwise 0f.
			return (!context.EmpireProducesStrategic[this.ResourceIndex - 1]) ? 0f : 1f;
		case TechnologyHelperOperationRefinedProperty.PropertyType.HasLuxury:
			return (!context.EmpireProducesLuxury[this.ResourceIndex - 1]) ? 0f : 1f;
		}
		throw new NotImplementedException("SourceType");
	}

	/// <summary>
	/// The base step runs first; then the index is checked against the range that fits the chosen
	/// property, and a bad value is only logged, not changed.
	/// </summary>
	public override void PostDeserialization(StaticString definitionName)
	{
		base.PostDeserialization(definitionName);
		// Luxury indices may run from 1 to 24.
		if (this.Property == TechnologyHelperOperationRefinedProperty.PropertyType.HasLuxury)
		{
			if (this.ResourceIndex < 1 || this.ResourceIndex > 24)
			{
				Data.LogError("{0} of {1} has an invalid ResourceIndex (must be between 1 and 24)", new object[]
				{
					base.GetType(),
					definitionName
				});
			}
		}
		// Strategic indices may run from 1 to 6.
		if (this.Property == TechnologyHelperOperationRefinedProperty.PropertyType.HasStrategic)
		{
			if (this.ResourceIndex < 1 || this.ResourceIndex > 6)
			{
				Data.LogError("{0} of {1} has an invalid ResourceIndex (must be between 1 and 6)", new object[]
				{
					base.GetType(),
					definitionName
				});
			}
		}
	}
}
