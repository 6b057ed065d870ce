/*
 * Curiosity effect that places one resource deposit on the curiosity's planet, picking it from the
 * configured references by the application seed. Apply looks the name up in the resource deposit
 * database and builds and loads the deposit. It then adds the definition's descriptors, refreshes
 * the deposit and attaches it to the planet.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;


public class CuriosityEffectDefinition_ResourceDeposit : CuriosityEffectDefinition
{
	private static Cyrotor.Utilities.Random random;

	/// <summary>
	/// Fetched from the database registry on the first Apply and reused afterwards.
	/// </summary>
	private IDatabase<ResourceDepositDefinition> resourceDepositDefinitions;

	public CuriosityEffectDefinition_ResourceDeposit()
	{
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "ResourceDepositReference")]
	public XmlNamedReference[] ResourceDepositReferences { get; set; }

	public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		Game.AssertNotNull(empire);
		Game.AssertNotNull(curiosity);
		// Reseeded on every call, so the same seed always picks the same reference from the same
		// list.
		CuriosityEffectDefinition_ResourceDeposit.random = new Cyrotor.Utilities.Random(applicationSeed);
		XmlNamedReference xmlNamedReference = this.ResourceDepositReferences[CuriosityEffectDefinition_ResourceDeposit.random.Next(0, this.ResourceDepositReferences.Length)];
		if (this.resourceDepositDefinitions == null)
		{
			this.resourceDepositDefinitions = Databases.GetDatabase<ResourceDepositDefinition>(false);
			Game.AssertNotNull(this.resourceDepositDefinitions);
		}
		ResourceDepositDefinition resourceDepositDefinition;
		this.resourceDepositDefinitions.TryGetValue(xmlNamedReference.Name, out resourceDepositDefinition);
		Game.AssertNotNull(resourceDepositDefinition);
		Planet planet = curiosity.CuriosityController as Planet;
		Game.AssertNotNull(planet);
		// The deposit's integer argument is the curiosity GUID plus the effect index, cast to int.
		// A GUID of 40 with effect index 2 gives 42, so different effects of one curiosity get
		// different values.
		ResourceDeposit resourceDeposit = new ResourceDeposit(planet, resourceDepositDefinition, (int)((ulong)curiosity.GUID + (ulong)((long)effectIndex)));
		resourceDeposit.Load(planet);
		foreach (SimulationDescriptor descriptor in resourceDepositDefinition.GetDescriptors())
		{
			resourceDeposit.AddDescriptor(descriptor, false);
		}
		// Refresh runs once, after all descriptors have been added.
		resourceDeposit.Refresh(false);
		planet.AddResourceDeposit(resourceDeposit);
		return new CuriosityEffectInfo_ResourceDeposit(resourceDeposit);
	}
}
