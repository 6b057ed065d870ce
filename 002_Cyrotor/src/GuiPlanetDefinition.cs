/*
 * Describes a planet type by its name alone, without a planet instance. Its descriptors are the
 * single database entry whose name equals the type, and its context tags tell the effect parser to
 * ignore the hidden-in-tooltip tag.
 */
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiPlanetDefinition : GuiWrapper, IDescriptorEffectProviderExtended, IDescriptorEffectProvider
{
	private Tags ignoreContextTags = new Tags();

	public GuiPlanetDefinition(string planetType) : base(planetType)
	{ }

	public override string TooltipClass
	{
		get { return "PlanetDefinition"; }
	}

	public StaticString DefaultClass
	{
		get { return "ClassPlanet"; }
	}

	public Tags IgnoreContextTags
	{
		get
		{
			// The same Tags instance is cleared and refilled on every read, so all callers share
			// one object.
			this.ignoreContextTags.Clear();
			this.ignoreContextTags.AddTag(Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser.IgnoreTooltipHidden);
			return this.ignoreContextTags;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		var descriptorsDatabase = global::Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor planetDescriptor = null;
		// Yields nothing when the database has no descriptor under this name.
		if (descriptorsDatabase.TryGetValue(this.Name, out planetDescriptor))
		{
			yield return planetDescriptor;
		}
		yield break;
	}
}
