/*
 * Shows one battle side's header: the empire icon and color, the leader name and, when present,
 * the main hero's portrait with a life gauge and tooltip. Bind(EncounterGroup) collects the leader
 * empire's non-reinforcement garrisons through the overridable BuildMainGuiBattleGarrisons. It
 * also picks the empire to display and takes the first garrison with an assigned hero as the main
 * hero. The ground-battle overload sets only the empire and clears the hero. Hiding the panel
 * calls Unbind, which clears the hero, the tooltip data and the garrisons.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleGroupInfoPanel : GuiPanel
{
	public AgePrimitiveImage MainEmpireIcon;

	public AgePrimitiveImage MainEmpireColorGradient;

	public AgePrimitiveImage MainHeroPortrait;

	public AgePrimitiveImage MainHeroLifeGauge;

	public AgePrimitiveLabel MainLeaderName;

	protected List<GuiBattleGarrison> guiBattleGarrisons = new List<GuiBattleGarrison>();

	protected GuiHero MainGuiHero { get; set; }

	protected GuiEmpire MainGuiEmpire { get; set; }

	public virtual void Bind(EncounterGroup encounterGroup)
	{
		BuildMainGuiBattleGarrisons(encounterGroup);
		// The player's own side shows its real empire. Any other side shows its DisplayedEmpire.
		Empire empire = ((encounterGroup.Leader.Empire == Gui.PlayerEmpire) ? encounterGroup.Leader.Empire : encounterGroup.Leader.DisplayedEmpire);
		MainGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
		MainGuiHero = null;
		// Only the first garrison with an assigned hero is used. If none has one, MainGuiHero
		// stays null and Refresh hides the portrait.
		for (int i = 0; i < guiBattleGarrisons.Count; i++)
		{
			if (guiBattleGarrisons[i].AssignedHero != null)
			{
				MainGuiHero = new GuiHero(guiBattleGarrisons[i].AssignedHero);
				break;
			}
		}
	}

	public virtual void Bind(GroundBattle groundBattle, Empire empire)
	{
		MainGuiHero = null;
		MainGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
	}

	public virtual void Unbind()
	{
		MainGuiHero = null;
		MainHeroPortrait.AgeTransform.AgeTooltip.ReleaseData();
		guiBattleGarrisons.Clear();
	}

	protected override void OnEndHide()
	{
		// Unbinding on every end of hide keeps garrisons from a previous battle from being
		// appended to the next Bind.
		Unbind();
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		MainEmpireIcon.Image = MainGuiEmpire.GuiFaction.GetImage(Gui.ImageSize.MediumInverted);
		MainEmpireIcon.TintColor = MainGuiEmpire.Empire.DefaultColor;
		MainEmpireColorGradient.TintColor = MainGuiEmpire.Empire.DefaultColor;
		if (MainLeaderName != null)
		{
			// A lesser empire's name is built from the first garrison, when at least one
			// garrison was added.
			if (MainGuiEmpire.Empire is LesserEmpire && guiBattleGarrisons.Count > 0 && guiBattleGarrisons[0] != null)
			{
				MainLeaderName.Text = MainGuiEmpire.GetLeaderAndFaction(guiBattleGarrisons[0].GUID, Gui.PlayerEmpire, false, false);
			}
			else
			{
				MainLeaderName.Text = MainGuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, false);
			}
		}
		MainHeroPortrait.Visible = MainGuiHero != null;
		if (MainHeroPortrait.Visible)
		{
			MainHeroPortrait.Image = MainGuiHero.GetImage(Gui.ImageSize.Large);
			// A zero maximum health gives a ratio of 0 and an empty gauge. For example, 30 of 120
			// health gives 0.25 and a PercentTop of 75, so the gauge is offset down by three
			// quarters.
			float healthRatio = ((MainGuiHero.ShipMaximumHealth != 0f) ? (MainGuiHero.ShipHealth / MainGuiHero.ShipMaximumHealth) : 0f);
			MainHeroLifeGauge.AgeTransform.PercentTop = 100f * (1f - healthRatio);
			AgeTooltip ageTooltip = MainHeroPortrait.AgeTransform.AgeTooltip;
			ageTooltip.Class = MainGuiHero.TooltipClass;
			ageTooltip.Target = MainGuiHero;
		}
	}

	protected virtual void BuildMainGuiBattleGarrisons(EncounterGroup encounterGroup)
	{
		for (int i = 0; i < encounterGroup.Setup.ContenderSetups.Count; i++)
		{
			EncounterContenderSetup encounterContenderSetup = encounterGroup.Setup.ContenderSetups[i];
			// Only setups whose contender index equals the leader empire's index are kept, so
			// allied contenders of other empires are left out.
			if (encounterContenderSetup.ContenderIndex != encounterGroup.Leader.Empire.Index)
			{
				continue;
			}
			for (int j = 0; j < encounterContenderSetup.GarrisonSetups.Count; j++)
			{
				// Garrisons are marked destroyed when the whole group is destroyed. Reinforcement
				// garrisons are built and then dropped.
				GuiBattleGarrison guiBattleGarrison = new GuiBattleGarrison(encounterContenderSetup.GarrisonSetups[j], encounterGroup.Status == EncounterEntityStatus.Destroyed, true);
				if (!guiBattleGarrison.IsReinforcement)
				{
					guiBattleGarrisons.Add(guiBattleGarrison);
				}
			}
		}
	}
}
