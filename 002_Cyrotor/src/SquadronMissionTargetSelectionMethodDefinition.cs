using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using UnityEngine;


/// <summary>
/// A target selection method determines all eligible targets and select the best one among all those for a squadron.
/// The mission target selection method intends to be highly customizable and can handles several target selection process.
/// </summary>
public abstract class SquadronMissionTargetSelectionMethodDefinition
{
	public enum SelectionMethodType
	{
		Scan,
		EventContext,
	}

	// This structure is used for sorting target selection scores and compare it.
	public struct TargetData : IComparable<TargetData>
	{
		public IBattleSimulationTarget Target;
		public float Score;

		public TargetData(IBattleSimulationTarget target, float score)
		{
			this.Target = target;
			this.Score = score;
		}

		/// <summary>
		/// Reversed comparison, so higher scores sort first: scores 3, 7, 5 become 7, 5, 3.
		/// List.Sort is not stable, so equal scores keep no fixed order.
		/// </summary>
		public int CompareTo(TargetData other)
		{
			return other.Score.CompareTo(this.Score);
		}
	}


	[XmlIgnore]
	public abstract SelectionMethodType Type { get; }


	public SquadronMissionTargetSelectionMethodDefinition()
	{
		this.TargetingAggroDistance = -1f;
		this.TargetTags = EncounterEntityTags.None;
	}

	/// <summary>
	/// Non-positive values, including the default -1, disable the range check.
	/// </summary>
	[XmlAttribute("TargetingAggroDistance")]
	[DefaultValue(-1f)]
	public float TargetingAggroDistance { get; set; }

	[XmlAttribute("TargetTags")]
	[DefaultValue(EncounterEntityTags.None)]
	public EncounterEntityTags TargetTags { get; set; }


	public abstract IBattleSimulationTarget GetBestTarget(IBattleSimulationEntity squadron, ref List<TargetData> validTargetsBuffer, params object[] parameters);

	public virtual bool IsTargetValid(IBattleSimulationTarget target, IBattleSimulationEntity squadron)
	{
		EncounterEntityTags targetTags = EncounterEntity.GetEntityTags(target, squadron);
		// Every required tag bit must be present on the target; None requires nothing.
		if ((targetTags & this.TargetTags) != this.TargetTags)
		{
			return false;
		}
		if (this.TargetingAggroDistance > 0)
		{
			// Distance is divided by Encounter.BattleScale before comparing: with a scale of 10, a
			// world distance of 500 counts as 50.
			float distance = Vector3.Distance(target.Position, squadron.Position) / Encounter.BattleScale;
			if (distance > this.TargetingAggroDistance)
			{
				return false;
			}
		}
		return true;
	}

	public virtual void PostDeserialization()
	{ }
}
