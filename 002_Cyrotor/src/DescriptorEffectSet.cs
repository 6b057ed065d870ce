/*
 * Holds a title, a default class, optional context tags to ignore and a sequence of simulation
 * descriptors, and hands that sequence back unchanged through GetDescriptors.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class DescriptorEffectSet : IDescriptorEffectProviderExtended, IDescriptorEffectProvider
{
	public DescriptorEffectSet(StaticString title, StaticString defaultClass, IEnumerable<SimulationDescriptor> descriptors)
	{
		this.Title = title;
		this.DefaultClass = defaultClass;
		this.descriptors = descriptors;
	}

	/// <summary>
	/// Chains to the three-argument constructor first, so only IgnoreContextTags is added here;
	/// with the other constructor it stays at its default.
	/// </summary>
	public DescriptorEffectSet(StaticString title, StaticString defaultClass, Tags ignoreContextTags, IEnumerable<SimulationDescriptor> descriptors) : this(title, defaultClass, descriptors)
	{
		this.IgnoreContextTags = ignoreContextTags;
	}

	public StaticString DefaultClass { get; private set; }

	public StaticString Title;

	public Tags IgnoreContextTags { get; private set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Returns the sequence given to the constructor, not a copy, so a lazy sequence is
		// evaluated again by each caller.
		return this.descriptors;
	}

	private IEnumerable<SimulationDescriptor> descriptors;
}
