/*
 * Wraps a planet terraformation definition to preview its effect on a planet. The target planet
 * type and gameplay types are read from the definition's descriptors by descriptor type.
 * GetFidsiDelta sums what one property gains from the new descriptors. With a planet context it
 * subtracts what the planet's current descriptors of the same types give, and returns the
 * difference colored. GetPopulationDelta adjusts raw maximum population by swapping planet-type
 * entries among the planet size descriptor's modifiers. replacedDescriptors is cleared and
 * refilled on each GetFidsiDelta call, so overlapping calls on one instance would share it.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public class GuiTerraformationConstructible : GuiConstructibleElement, ITerraformationConstructibleProvider
{
	public GuiTerraformationConstructible(PlanetTerraformationDefinition terraformationDefinition) : base(terraformationDefinition)
	{
	}

	public PlanetTerraformationDefinition TerraformationConstructible
	{
		get
		{
			return this.Constructible as PlanetTerraformationDefinition;
		}
	}

	public StaticString PlanetType
	{
		get
		{
			// The first descriptor of type "PlanetType" wins; the result is empty when none
			// exists.
			for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
			{
				if (this.TerraformationConstructible.Descriptors[i].Type == GuiTerraformationConstructible.ReadOnlyPlanetType)
				{
					return this.TerraformationConstructible.Descriptors[i].Name;
				}
			}
			return StaticString.Empty;
		}
	}

	public List<StaticString> PlanetGameplayTypes
	{
		get
		{
			List<StaticString> list = new List<StaticString>();
			for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
			{
				if (this.TerraformationConstructible.Descriptors[i].Type == GuiTerraformationConstructible.ReadOnlyPlanetGameplayType)
				{
					list.Add(this.TerraformationConstructible.Descriptors[i].Name);
				}
			}
			return list;
		}
	}

	public override bool DisplaySubCategoryString
	{
		get
		{
			return false;
		}
	}

	public string GetFidsiDelta(SimulationObject context, GuiSimulationProperty simulationProperty)
	{
		float totalValue = 0f;
		for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
		{
			SimulationDescriptor descriptor = this.TerraformationConstructible.Descriptors[i];
			totalValue += this.GetValueFromDescriptor(descriptor, simulationProperty);
		}
		if (context != null)
		{
			// The change is the new total minus what the replaced descriptors gave. For example,
			// the new descriptors add 5 and the replaced planet type added 3, so the delta is +2
			// in the positive color.
			float delta = totalValue;
			this.replacedDescriptors.Clear();
			this.GetReplacedDescriptors(context, this.replacedDescriptors);
			for (int j = 0; j < this.replacedDescriptors.Count; j++)
			{
				SimulationDescriptor replacedDescriptor = this.replacedDescriptors[j];
				delta -= this.GetValueFromDescriptor(replacedDescriptor, simulationProperty);
			}
			string formattedDelta = Gui.FormatAmount(delta, true, true, true);
			string colorKey;
			// Deltas that round to zero get the neutral color, so -0.4 shows neutral even though
			// it is negative.
			if (Math.Round((double)delta) == 0.0)
			{
				colorKey = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorNonInteractiveText", false));
			}
			else if (delta > 0f)
			{
				colorKey = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorGrowthPositive", false));
			}
			else
			{
				colorKey = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorGrowthNegative", false));
			}
			return colorKey + formattedDelta + Gui.RevertString;
		}
		// Without a context the raw total of the new descriptors is shown, with no color.
		return Gui.FormatAmount(totalValue, true, true, false);
	}

	public string GetPopulationDelta(SimulationObject context)
	{
		float delta = 0f;
		// Unlike GetFidsiDelta, this needs a non-null context, and the planet must have both a
		// size and a type descriptor.
		float maximumPopulation = context.GetPropertyValue(SimulationProperties.Planet.RawMaximumPopulation);
		SimulationDescriptor descriptorFromType = context.GetDescriptorFromType(GuiTerraformationConstructible.ReadOnlyPlanetSize);
		Gui.AssertNotNull(descriptorFromType);
		SimulationDescriptor typeDescriptor = context.GetDescriptorFromType(GuiTerraformationConstructible.ReadOnlyPlanetType);
		Gui.AssertNotNull(typeDescriptor);
		StaticString name = typeDescriptor.Name;
		StaticString planetType = this.PlanetType;
		Gui.AssertNotNull(planetType);
		// Among the size descriptor's modifiers, entries whose path mentions the current planet
		// type are subtracted and those mentioning the target type are added. The current type is
		// tested first. For example, current 4 and target 6 gives +2.
		for (int i = 0; i < descriptorFromType.SimulationModifierDescriptors.Length; i++)
		{
			SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = descriptorFromType.SimulationModifierDescriptors[i] as SingleSimulationModifierDescriptor;
			if (singleSimulationModifierDescriptor != null)
			{
				float modifierValue;
				// Modifier values that do not parse as numbers are ignored.
				if (float.TryParse(singleSimulationModifierDescriptor.Value, out modifierValue))
				{
					string modifierPath = singleSimulationModifierDescriptor.Path.ToString();
					if (modifierPath.Contains(name))
					{
						delta -= modifierValue;
					}
					else if (modifierPath.Contains(planetType))
					{
						delta += modifierValue;
					}
				}
			}
		}
		// The shown maximum is the current raw maximum plus the delta, followed by the colored
		// delta in parentheses.
		maximumPopulation += delta;
		string colorKey;
		if (Math.Round((double)delta) == 0.0)
		{
			colorKey = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorNonInteractiveText", false));
		}
		else if (delta > 0f)
		{
			colorKey = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorGrowthPositive", false));
		}
		else
		{
			colorKey = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorGrowthNegative", false));
		}
		return string.Format("{0} [Population] {1}({2}){3}", new object[]
		{
			Gui.FormatAmount(maximumPopulation, true, true, false),
			colorKey,
			Gui.FormatAmount(delta, true, true, true),
			Gui.RevertString
		});
	}

	private void GetReplacedDescriptors(SimulationObject context, List<SimulationDescriptor> descriptors)
	{
		for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
		{
			// For each descriptor type in the definition, the planet's current descriptor of that
			// type is the one replaced; a descriptor found twice is added only once.
			SimulationDescriptor descriptorFromType = context.GetDescriptorFromType(this.TerraformationConstructible.Descriptors[i].Type);
			if (descriptorFromType != null)
			{
				if (!descriptors.Contains(descriptorFromType))
				{
					descriptors.Add(descriptorFromType);
				}
			}
		}
	}

	private float GetValueFromDescriptor(SimulationDescriptor descriptor, GuiSimulationProperty simulationProperty)
	{
		if (descriptor.SimulationModifierDescriptors == null)
		{
			return 0f;
		}
		float value = 0f;
		for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
		{
			SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = descriptor.SimulationModifierDescriptors[i] as SingleSimulationModifierDescriptor;
			if (singleSimulationModifierDescriptor != null && singleSimulationModifierDescriptor.TargetPropertyName == simulationProperty.Name)
			{
				float modifierValue;
				if (float.TryParse(singleSimulationModifierDescriptor.Value, out modifierValue))
				{
					// Additions count as positive, multiplications are ignored, and any other
					// operation is subtracted.
					if (singleSimulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Addition)
					{
						value += modifierValue;
					}
					else if (singleSimulationModifierDescriptor.Operation != SimulationModifierDescriptor.ModifierOperation.Multiplication)
					{
						value -= modifierValue;
					}
				}
			}
		}
		return value;
	}

	private static readonly StaticString ReadOnlyPlanetSize = "PlanetSize";

	private static readonly StaticString ReadOnlyPlanetType = "PlanetType";

	private static readonly StaticString ReadOnlyPlanetGameplayType = "PlanetGameplayType";

	/// <summary>
	/// A reused scratch list for GetReplacedDescriptors, cleared at the start of each GetFidsiDelta
	/// call.
	/// </summary>
	private List<SimulationDescriptor> replacedDescriptors = new List<SimulationDescriptor>();
}
