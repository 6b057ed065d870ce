/*
 * Describes where a battle action's effects land: prerequisites, an optional target filter that
 * picks the entities, and named references to the battle effect definitions applied to them.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;

public class BattleEffectApplicationContextDefinition : IPrerequisiteProvider
{
	public BattleEffectApplicationContextDefinition()
	{
	}

	[XmlElement(typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public virtual Prerequisite[] Prerequisites { get; set; }

	[XmlElement(typeof(BattleEffectTargetFilterDefinition), ElementName = "TargetFilter")]
	public BattleEffectTargetFilterDefinition TargetFilter { get; set; }

	[XmlIgnore]
	public BattleEffectDefinition[] BattleEffects
	{
		get
		{
			// The references are resolved on first access, and the cache field is passed by ref so
			// the resolver can fill battleEffectDefinitions.
			return XmlNamedReference.GetInstancesFromXmlReferences<BattleEffectDefinition>(this.BattleEffectReferences, ref this.battleEffectDefinitions);
		}
	}

	[XmlElement(typeof(XmlNamedReference), ElementName = "BattleEffectReference")]
	public XmlNamedReference[] BattleEffectReferences { get; set; }

	public IEnumerable<IBattleSimulationEntity> GetFilteredTargets(IBattleSimulationEntity actionOwner, BattleSimulationEvent activationContext)
	{
		// As an iterator, this check runs only when enumeration starts. A missing filter yields no
		// targets.
		if (this.TargetFilter == null)
		{
			yield break;
		}
		foreach (IBattleSimulationEntity target in this.TargetFilter.GetFilteredTargets(actionOwner, activationContext))
		{
			yield return target;
		}
	}

	public void GetFilteredTargets(IBattleSimulationEntity actionOwner, BattleSimulationEvent activationContext, ref List<IEncounterEntity> result)
	{
		// Without a filter the caller's list is left untouched; otherwise the list is passed on to
		// the filter.
		if (this.TargetFilter == null)
		{
			return;
		}
		this.TargetFilter.GetFilteredTargets(actionOwner, activationContext, ref result);
	}

	private BattleEffectDefinition[] battleEffectDefinitions;
}
