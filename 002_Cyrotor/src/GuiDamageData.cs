/*
 * Describes one damage type in an encounter for display, holding its normal and critical values
 * and both groups taking part. At construction it collects the names of the groups' current plays
 * whose status modifiers target a property listed in the element's damage modifiers.
 * AffectingPlayNames exposes that list. Title and description switch to "Critical" localization
 * keys when a critical value is present. The colour comes from the element, or else from the own
 * group's leader empire.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiDamageData : GuiWrapper, IAffectingPlaysProvider
{
	private DamageDataGuiElement damageDataGuiElement;

	/// <summary>
	/// Target property names taken from the element's damage modifiers; filled before the group
	/// scans, which match against it.
	/// </summary>
	private List<StaticString> affectedProperties = new List<StaticString>();

	private List<string> affectingPlayNames = new List<string>();

	public GuiDamageData(StaticString damageType, float value, float criticalValue, EncounterGroup myEncounterGroup, EncounterGroup opponentEncounterGroup, string tooltipSuffix) : base(damageType)
	{
		this.damageDataGuiElement = (base.guiElement as DamageDataGuiElement);
		this.DamageType = damageType;
		this.Value = value;
		this.CriticalValue = criticalValue;
		this.MyEncounterGroup = myEncounterGroup;
		this.OpponentEncounterGroup = opponentEncounterGroup;
		this.TooltipSuffix = tooltipSuffix;
		// Must run after the element and both groups are stored, since it reads all three.
		this.RefreshAffectingPlays();
	}

	public StaticString DamageType { get; private set; }

	public float Value { get; private set; }

	public float CriticalValue { get; private set; }

	public EncounterGroup MyEncounterGroup { get; private set; }

	public EncounterGroup OpponentEncounterGroup { get; private set; }

	public string TooltipSuffix { get; private set; }

	public List<string> AffectingPlayNames
	{
		get
		{
			return this.affectingPlayNames;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "DamageGaugeCell";
		}
	}

	public override string Title
	{
		get
		{
			// The key is the element title, then "Critical" when CriticalValue is positive, then
			// the suffix; values are floored, e.g. 12.7 and 3.2 show as "12" and "3".
			if (this.CriticalValue > 0f)
			{
				return Gui.Localize(this.guiElement.Title + "Critical" + this.TooltipSuffix, new object[]
				{
					Mathf.Floor(this.Value).ToString(),
					Mathf.Floor(this.CriticalValue).ToString()
				});
			}
			return Gui.Localize(this.guiElement.Title + this.TooltipSuffix, new object[]
			{
				Mathf.Floor(this.Value).ToString()
			});
		}
	}

	public override string Description
	{
		get
		{
			if (this.CriticalValue > 0f)
			{
				return Gui.Localize(this.guiElement.Description + "Critical" + this.TooltipSuffix, new object[0]);
			}
			return Gui.Localize(this.guiElement.Description + this.TooltipSuffix, new object[0]);
		}
	}

	public override Color Color
	{
		get
		{
			// Color.clear in the element means no fixed colour, so the own group's leader empire
			// colour is used.
			if (this.damageDataGuiElement.Color != Color.clear)
			{
				return this.damageDataGuiElement.Color;
			}
			return this.MyEncounterGroup.Leader.Empire.Color;
		}
	}

	private void RefreshAffectingPlays()
	{
		this.affectingPlayNames.Clear();
		this.affectedProperties.Clear();
		// Without a matching element both lists stay empty and an error is logged.
		if (this.damageDataGuiElement == null)
		{
			global::Gui.LogError("No damage data gui Element for type ", new object[]
			{
				this.DamageType
			});
			return;
		}
		if (this.damageDataGuiElement.DamageModifiers != null)
		{
			for (int i = 0; i < this.damageDataGuiElement.DamageModifiers.Length; i++)
			{
				this.affectedProperties.Add(this.damageDataGuiElement.DamageModifiers[i].PropertyName);
			}
		}
		// Own-group plays are matched against same-group modifiers and opponent plays against
		// other-group modifiers, unless the element inverts the scope.
		this.RefreshAffectingPlayOfGroup(this.MyEncounterGroup, EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup);
		this.RefreshAffectingPlayOfGroup(this.OpponentEncounterGroup, EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups);
	}

	private void RefreshAffectingPlayOfGroup(EncounterGroup encounterGroup, EncounterPlayStatusModifierDefinition.ApplicationScopeTags applicationScope)
	{
		EncounterPlayDefinition playDefinition = encounterGroup.PlayDefinition;
		// Status tags are resolved with a null argument, and only the modifiers for those tags are
		// examined.
		EncounterPlayStatusTags statusTags = playDefinition.ResolveStatusTags(null);
		if (this.damageDataGuiElement.InverseApplicationScope)
		{
			if (applicationScope == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup)
			{
				applicationScope = EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups;
			}
			else if (applicationScope == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups)
			{
				applicationScope = EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup;
			}
		}
		foreach (EncounterPlayStatusModifierDefinition encounterPlayStatusModifierDefinition in playDefinition.GetModifiersByStatus(statusTags))
		{
			// Modifiers scoped to all groups qualify whichever group is scanned.
			if (encounterPlayStatusModifierDefinition.ScopeTags == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.AllGroups || encounterPlayStatusModifierDefinition.ScopeTags == applicationScope)
			{
				foreach (SimulationDescriptor simulationDescriptor in encounterPlayStatusModifierDefinition.GetDescriptors())
				{
					for (int j = 0; j < simulationDescriptor.SimulationModifierDescriptors.Length; j++)
					{
						if (this.affectedProperties.Contains(simulationDescriptor.SimulationModifierDescriptors[j].TargetPropertyName))
						{
							this.affectingPlayNames.AddOnce(playDefinition.Name);
						}
					}
				}
			}
		}
	}
}
