/*
 * A data-table entry, read from XML, describes a ground battle strategy: the opponent it targets,
 * its prerequisites, its effect descriptor references and a list of invasion effects, each tagged
 * with its own opponent. Both descriptor arrays are resolved from their XML references when first
 * read and held in private fields. GetDescriptors merges the strategy's own descriptors with those
 * of every invasion effect into one sequence.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class GroundBattleStrategyDefinition : DatatableElement, IPrerequisiteProvider, IDescriptorEffectProvider
{
	[XmlAttribute(AttributeName = "Opponent")]
	public GroundBattleOpponent Opponent
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	public Prerequisite[] Prerequisites
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(InvasionEffect), ElementName = "InvasionEffect")]
	public InvasionEffect[] InvasionEffects
	{
		get;
		set;
	}

	[XmlIgnore]
	public SimulationDescriptor[] EffectDescriptors
	{
		get
		{
			// When the cached array is set it is returned as is; otherwise the helper gets the
			// field by reference along with the XML references, and its result is returned.
			return effectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableEffectDescriptorReferences, ref effectDescriptors);
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return ReadOnlyDefaultClass;
		}
	}

	/// <summary>
	/// Yields the strategy's own descriptors first, then each invasion effect's descriptors in
	/// array order, whatever that effect's Opponent is. Null arrays are skipped, so an empty
	/// sequence results when all are null.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (EffectDescriptors != null)
		{
			for (int indexEffectDescriptor = 0; indexEffectDescriptor < EffectDescriptors.Length; indexEffectDescriptor++)
			{
				yield return EffectDescriptors[indexEffectDescriptor];
			}
		}
		if (InvasionEffects != null)
		{
			for (int indexInvasionEffect = 0; indexInvasionEffect < InvasionEffects.Length; indexInvasionEffect++)
			{
				InvasionEffect invasionEffect = InvasionEffects[indexInvasionEffect];
				if (invasionEffect.EffectDescriptors != null)
				{
					for (int indexEffectDescriptor = 0; indexEffectDescriptor < invasionEffect.EffectDescriptors.Length; indexEffectDescriptor++)
					{
						yield return invasionEffect.EffectDescriptors[indexEffectDescriptor];
					}
				}
			}
		}
		yield break;
	}

	public static readonly StaticString ReadOnlyDefaultClass = "ClassColonizedStarSystem";

	private SimulationDescriptor[] effectDescriptors;

	public class InvasionEffect
	{
		[XmlAttribute(AttributeName = "Opponent")]
		public GroundBattleOpponent Opponent
		{
			get;
			set;
		}

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
		public SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences
		{
			get;
			set;
		}

		[XmlIgnore]
		public SimulationDescriptor[] EffectDescriptors
		{
			get
			{
				return effectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableEffectDescriptorReferences, ref effectDescriptors);
			}
		}

		private SimulationDescriptor[] effectDescriptors;
	}
}
