/*
 * Shows, above a docking slot, a pole label that summarizes the garrisons docked there. Bind
 * subscribes to the slot's node and garrison collection events, anchors the label, gathers the
 * docked garrisons with their own event subscriptions and hands that list to the fleet lozenge;
 * Unbind undoes each step while DockingSlot is still set. Refresh derives the privateer and
 * camouflage icons and a list of distinct minigame teams from the gathered fleets. Event handlers
 * act only while the label is shown, and a garrison collection change rebuilds the list and
 * rebinds the lozenge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.View;
using UnityEngine;

public class DockLabel : BaseLabelWithPole
{
	/// <summary>
	/// Bound to dockedGarrisons; Refresh disables it when the slot contains automated fleets.
	/// </summary>
	public GarrisonsLabelButton FleetLozenge;

	public AgeTooltip CenterTooltip;

	public AgeTransform PrivateersIconGroup;

	public AgePrimitiveImage PrivateersIcon;

	public AgePrimitiveImage CamouflageIcon;

	public AgeTransform MinigameTeamsTable;

	public UnityEngine.Transform MinigameTeamItemPrefab;

	/// <summary>
	/// Filled by FillDockedGarrisons, which subscribes to each entry's events; ClearDockedGarrisons
	/// must detach them before the list is emptied.
	/// </summary>
	private List<Garrison> dockedGarrisons = new List<Garrison>();

	/// <summary>
	/// Scratch list rebuilt on every Refresh, holding each team once.
	/// </summary>
	private List<MinigameTeam> dockedGarrisonTeams = new List<MinigameTeam>();

	public DockingSlotCursorTarget DockingSlot
	{
		get;
		private set;
	}

	public event Action<DockLabel> OnClick;

	public void Bind(DockLabelsWindow client, DockingSlotCursorTarget dockSlot)
	{
		this.DockingSlot = dockSlot;
		dockSlot.GameNode.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
		dockSlot.GalaxyGarrisonsCollectionChanged += new CollectionChangeEventHandler(this.DockingSlot_GalaxyGarrisonsCollectionChanged);
		// The label anchors to a DummyDockLabelReference child when the slot has one, otherwise to
		// the slot's own transform.
		DummyDockLabelReference dummyReference = dockSlot.GetComponentInChildren<DummyDockLabelReference>();
		base.Bind(client, (dummyReference != null) ? dummyReference.transform : dockSlot.transform);
		// Garrisons are gathered before the lozenge is bound, because the lozenge receives this
		// list.
		this.FillDockedGarrisons();
		this.FleetLozenge.Bind(this.dockedGarrisons);
		this.HidePartiallyIfAllAutomated();
		this.Dirty = true;
	}

	public override void Unbind()
	{
		this.FleetLozenge.Unbind();
		this.ClearDockedGarrisons();
		// DockingSlot is still needed to unsubscribe, so it is nulled only afterwards.
		this.DockingSlot.GameNode.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
		this.DockingSlot.GalaxyGarrisonsCollectionChanged -= new CollectionChangeEventHandler(this.DockingSlot_GalaxyGarrisonsCollectionChanged);
		this.DockingSlot = null;
		this.Dirty = false;
		base.Unbind();
	}

	public override void RefreshPositionAndSize()
	{
		// The anchor is resolved again on every call, so a reference child added after Bind is
		// picked up.
		DummyDockLabelReference dummyReference = this.DockingSlot.GetComponentInChildren<DummyDockLabelReference>();
		this.anchor = ((dummyReference != null) ? dummyReference.transform : this.DockingSlot.transform);
		base.RefreshPositionAndSize();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.FleetLozenge.Refresh();
		this.FleetLozenge.SetupTooltip(this.CenterTooltip);
		this.FleetLozenge.AgeTransform.Enable = !this.DockingSlot.ContainsAutomatedFleets;
		this.dockedGarrisonTeams.Clear();
		bool hasPrivateers = false;
		bool hasCamouflaged = false;
		// Privateer and camouflage icons count only fleets of the player's empire, while teams
		// come from every docked fleet. Example: fleets in teams A and A, B give the table A, B.
		foreach (Garrison garrison in this.dockedGarrisons)
		{
			Fleet fleet = garrison as Fleet;
			if (fleet != null && fleet.IsPrivateering && fleet.Empire == Gui.PlayerEmpire)
			{
				hasPrivateers = true;
			}
			if (fleet != null && fleet.IsCamouflaged && fleet.Empire == Gui.PlayerEmpire)
			{
				hasCamouflaged = true;
			}
			if (fleet != null)
			{
				foreach (KeyValuePair<GameEntityGUID, MinigameTeam> teamEntry in fleet.TeamByMinigameGUID)
				{
					if (!this.dockedGarrisonTeams.Contains(teamEntry.Value))
					{
						this.dockedGarrisonTeams.Add(teamEntry.Value);
					}
				}
			}
		}
		this.RefreshPrivateersGroup(hasPrivateers);
		this.RefreshCamouflageIcon(hasCamouflaged);
		// Enough rows are reserved first, then filled one per team, then laid out.
		this.MinigameTeamsTable.ReserveChildren(this.dockedGarrisonTeams.Count, this.MinigameTeamItemPrefab, "MinigameTeamItem");
		this.MinigameTeamsTable.RefreshChildrenIList<MinigameTeam>(this.dockedGarrisonTeams, new AgeTransform.RefreshTableItem<MinigameTeam>(this.RefreshFleetMinigameTeamItem));
		this.MinigameTeamsTable.ArrangeChildren(false);
	}

	protected override string GetBoundGameObjectName()
	{
		// Built from the node's name and GUID and the slot empire's index; an empire index of 2,
		// for example, ends the name with Empire2.
		return string.Format("DockLabel_{0}_{1}_Empire{2}", this.DockingSlot.GameNode.LocalizedName, this.DockingSlot.GameNode.GUID, this.DockingSlot.Empire.Index);
	}

	protected void OnClickCb(GameObject obj = null)
	{
		Gui.Assert(!this.DockingSlot.ContainsAutomatedFleets, "Cannot select Automated fleets", new object[0]);
		if (this.OnClick != null)
		{
			this.OnClick(this);
		}
		// Listeners run first; the cursor service then selects the slot only if it is not already
		// selected.
		if (!this.DockingSlot.Selected)
		{
			Cyrotor.Unity.View.ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
			Gui.AssertNotNull<Cyrotor.Unity.View.ICursorService>(cursorService);
			cursorService.Select(this.DockingSlot);
		}
	}

	protected void RefreshPrivateersGroup(bool isPrivateers)
	{
		// Both references are optional; when either is missing the group is left untouched. The
		// tint is applied only when the group becomes visible.
		if (this.PrivateersIconGroup != null && this.PrivateersIcon != null)
		{
			this.PrivateersIconGroup.Visible = isPrivateers;
			if (this.PrivateersIconGroup.Visible)
			{
				this.PrivateersIcon.TintColor = Gui.GetPaletteColor("CustomPirateEmpire");
			}
		}
	}

	protected void RefreshCamouflageIcon(bool isCamouflaged)
	{
		if (this.CamouflageIcon != null)
		{
			this.CamouflageIcon.Visible = isCamouflaged;
		}
	}

	protected void RefreshFleetMinigameTeamItem(AgeTransform item, MinigameTeam team, int index)
	{
		FleetMinigameTeamItem teamItem = item.GetComponent<FleetMinigameTeamItem>();
		if (teamItem != null)
		{
			teamItem.Refresh(team);
		}
	}

	protected void Fleet_AssignedHeroChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	protected void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	protected void Fleet_EmpireChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void HidePartiallyIfAllAutomated()
	{
		// Stays true only if every entry is an automated Fleet; an empty list also leaves it true
		// and hides the lozenge, pole and team table. Example: an automated fleet plus a hangar
		// garrison that is not a Fleet gives false.
		bool allAutomated = true;
		for (int i = 0; i < this.dockedGarrisons.Count; i++)
		{
			Fleet fleet = this.dockedGarrisons[i] as Fleet;
			if (fleet == null || !fleet.IsAutomated)
			{
				allAutomated = false;
			}
		}
		this.FleetLozenge.AgeTransform.Visible = !allAutomated;
		this.LabelPole.Visible = !allAutomated;
		if (this.PrivateersIconGroup != null)
		{
			// The AND lets this step only hide the privateer group, never show it;
			// RefreshPrivateersGroup decides showing.
			this.PrivateersIconGroup.Visible &= !allAutomated;
		}
		this.MinigameTeamsTable.Visible = !allAutomated;
	}

	private void FillDockedGarrisons()
	{
		this.ClearDockedGarrisons();
		// The hangar garrison is listed only when it has ships, belongs to the player's empire and
		// the slot holds no attached mothership, and only its CompositionChanged is followed.
		bool hasHangarGarrison = this.DockingSlot.GalaxyHangar != null && this.DockingSlot.GalaxyHangar.Garrison != null && this.DockingSlot.GalaxyHangar.Garrison.ShipsCount > 0;
		bool isPlayerHangarGarrison = hasHangarGarrison && this.DockingSlot.GalaxyHangar.Garrison.Empire == Gui.PlayerEmpire;
		bool containsAttachedMothership = this.DockingSlot.ContainsAttachedMothership;
		if (hasHangarGarrison && isPlayerHangarGarrison && !containsAttachedMothership)
		{
			this.dockedGarrisons.Add(this.DockingSlot.GalaxyHangar.Garrison);
			this.DockingSlot.GalaxyHangar.Garrison.CompositionChanged += new EventHandler(this.Fleet_CompositionChanged);
		}
		foreach (GalaxyFleet galaxyFleet in this.DockingSlot.GalaxyFleets)
		{
			// Null entries and destroyed fleets are skipped.
			if (!(galaxyFleet == null) && !galaxyFleet.Fleet.Destroyed)
			{
				this.dockedGarrisons.Add(galaxyFleet.Fleet);
				galaxyFleet.Fleet.CompositionChanged += new EventHandler(this.Fleet_CompositionChanged);
				galaxyFleet.Fleet.AssignedHeroChanged += new EventHandler(this.Fleet_AssignedHeroChanged);
				galaxyFleet.Fleet.EmpireChanged += new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
			}
		}
	}

	private void ClearDockedGarrisons()
	{
		for (int i = 0; i < this.dockedGarrisons.Count; i++)
		{
			Garrison garrison = this.dockedGarrisons[i];
			// Every handler attached in FillDockedGarrisons is detached so released garrisons no
			// longer reach this label.
			garrison.CompositionChanged -= new EventHandler(this.Fleet_CompositionChanged);
			Fleet fleet = garrison as Fleet;
			if (fleet != null)
			{
				fleet.CompositionChanged -= new EventHandler(this.Fleet_CompositionChanged);
				fleet.AssignedHeroChanged -= new EventHandler(this.Fleet_AssignedHeroChanged);
				fleet.EmpireChanged -= new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
			}
		}
		this.dockedGarrisons.Clear();
	}

	private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void DockingSlot_GalaxyGarrisonsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// While hidden, the garrison list keeps its old contents; a change rebuilds it only while
		// the label is shown.
		if (base.Shown)
		{
			this.FillDockedGarrisons();
			this.FleetLozenge.Bind(this.dockedGarrisons);
			this.HidePartiallyIfAllAutomated();
			this.Dirty = true;
		}
	}
}
