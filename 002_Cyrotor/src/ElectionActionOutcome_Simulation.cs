/*
 * Election outcome that, on a successful probability roll, adds the simulation descriptor named by
 * DescriptorName to the senate and returns true; otherwise it returns false. It also exposes that
 * single descriptor, with the default class "ClassSenate", to effect providers.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ElectionActionOutcome_Simulation : ElectionActionOutcome, IDescriptorEffectProvider
{
	private static readonly StaticString ReadOnlyDefaultClass = "ClassSenate";

	private SimulationDescriptor descriptor;

	[XmlAttribute("DescriptorName")]
	public string DescriptorName { get; set; }

	[XmlIgnore]
	SimulationDescriptor Descriptor
	{
		get
		{
			// Looked up by name on first access; once found it is cached, and a null result is
			// looked up again on the next access.
			if (this.descriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				this.descriptor = database.GetValue(this.DescriptorName);
			}
			return this.descriptor;
		}
	}

	[XmlIgnore]
	StaticString IDescriptorEffectProvider.DefaultClass
	{
		get
		{
			return ElectionActionOutcome_Simulation.ReadOnlyDefaultClass;
		}
	}

	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		yield return this.Descriptor;
	}

	public override bool Apply(Senate senate)
	{
		if (senate == null)
		{
			throw new NullReferenceException("senate");
		}
		var iGameService = Services.GetService<IGameService>();
		var game = iGameService.Game as Game;
		// Same seed sum as the other outcomes: galaxy seed, turn, senate random seed and this
		// outcome's Index.
		if (base.ProbabilityRollSucceed((int)game.Galaxy.Seed + game.Turn + senate.RandomSeed + this.Index))
		{
			Game.AssertNotNull(this.Descriptor);
			senate.AddDescriptor(this.Descriptor, false);
			return true;
		}
		return false;
	}

	public override string ToString()
	{
		// Reads Descriptor, so this may trigger the database lookup.
		return string.Format("{0} {1}", base.GetType(), this.Descriptor);
	}
}
