/*
 * Pairs a gui element with one simulation descriptor, either looked up by name in the descriptor
 * database or passed in directly. It exposes that descriptor with a default class for effect
 * display. GetDescriptors yields that one descriptor or nothing.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GuiDescriptorEffect : GuiWrapper, IDescriptorEffectProvider
{
	public GuiDescriptorEffect(StaticString guiElementName, StaticString simulationDescriptorName, StaticString defaultClass) : base(guiElementName)
	{
		Cyrotor.Unity.Framework.IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Gui.AssertNotNull(database);
		SimulationDescriptor simulationDescriptor;
		// An unknown name leaves SimulationDescriptor null, so GetDescriptors yields nothing.
		database.TryGetValue(simulationDescriptorName, out simulationDescriptor);
		this.SimulationDescriptor = simulationDescriptor;
		this.DefaultClass = defaultClass;
	}

	public GuiDescriptorEffect(StaticString guiElementName, SimulationDescriptor simulationDescriptor, StaticString defaultClass) : base(guiElementName)
	{
		this.SimulationDescriptor = simulationDescriptor;
		this.DefaultClass = defaultClass;
	}

	public SimulationDescriptor SimulationDescriptor { get; private set; }

	public StaticString DefaultClass { get; private set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// As an iterator, this check runs lazily each time the result is enumerated.
		if (this.SimulationDescriptor != null)
		{
			yield return this.SimulationDescriptor;
		}
		yield break;
	}
}
