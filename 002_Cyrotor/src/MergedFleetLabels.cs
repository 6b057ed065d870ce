/*
 * Groups several fleet labels into one label placed at the average world position of their fleets,
 * and keeps that group in step with its members. AddLabel hides each member and subscribes to its
 * anchor, fleet and unbind events; those handlers set Dirty or PositionDirty, and Refresh and
 * RefreshPositionAndSize act on the flags. Refresh turns the member fleets into garrisons for the
 * dual buttons and builds a table of the distinct minigame teams. Removing members shows them
 * again, unsubscribes them and raises LabelUnmerged; once a single member is left the whole group
 * is taken apart, and an empty group raises EmptyMergedLabel. Clicking the buttons selects the
 * matching fleets through the cursor service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;


public class MergedFleetLabels : BaseLabelWithPole
{
	// Events
	public event Action<MergedFleetLabels> SubAnchorsMoved;
	public event Action<FleetLabel> LabelUnmerged;
	public event Action<MergedFleetLabels> EmptyMergedLabel;

	// Properties
	public override bool IsBound { get { return this.mergedLabels.Count > 1; } }
	/// <summary>
	/// Set by AddLabel, RemoveLabel, member anchor moves and SpecificUpdate; cleared by Bind and
	/// RefreshPositionAndSize.
	/// </summary>
	public bool PositionDirty { get; private set; }

	// GUI fields
	public DualGarrisonsLabelButtons GarrisonsButtons;
	public AgeTooltip CenterTooltip;
	public AgeTransform MinigameTeamsTable;
	public Transform MinigameTeamItemPrefab;

	// Utils fields
	private List<FleetLabel> mergedLabels = new List<FleetLabel>();
	/// <summary>
	/// Guards against re-entry, since RemoveLabel calls RemoveAllLabels when one member is left.
	/// </summary>
	private bool isClearingAllLabels;
	private List<Garrison> garrisons = new List<Garrison>();
	private List<MinigameTeam> garrisonTeams = new List<MinigameTeam>();

	#region Monobehaviour methods
	protected override IEnumerator Start()
	{
		yield return base.Start();
		this.GarrisonsButtons.OnClick += this.OnClick;
	}
	#endregion

	#region BaseLabelWithPole implementation
	public void Bind(FleetLabelsWindow window)
	{
		this.Bind(window, null);
		this.PositionDirty = false;
	}

	public override void Unbind()
	{
		this.CenterTooltip.ReleaseData();
		this.RemoveAllLabels();
	}

	/// <summary>
	/// The label stays hidden while merged; UnmergeLabel shows it again and removes these same
	/// three handlers.
	/// </summary>
	public void AddLabel(FleetLabel label)
	{
		label.Hide(true);
		label.AnchorMoved += this.FleetLabel_PositionAndSizeRefreshed;
		label.FleetUpdated += this.FleetLabel_FleetRefreshed;
		label.LabelUnbound += this.FleetLabel_Unbound;
		this.mergedLabels.Add(label);
		label.IsMerged = true;
		this.Dirty = true;
		this.PositionDirty = true;
	}

	public override void RefreshPositionAndSize()
	{
		// Averages the member fleet positions: fleets at x = 0 and x = 10 place the label at x =
		// 5. With no members the position is left as it was, but the flag is still cleared.
		Vector3 c = Vector3.zero;
		for (int i = 0; i < this.mergedLabels.Count; i++)
		{
			c += this.mergedLabels[i].GalaxyFleet.transform.position;
		}
		if (this.mergedLabels.Count > 0)
		{
			c /= this.mergedLabels.Count;
			this.RefreshPositionAndSize(c);
		}
		this.PositionDirty = false;
	}

	public void RemoveAllLabels()
	{
		if (!this.isClearingAllLabels)
		{
			this.isClearingAllLabels = true;
			// Each pass walks backwards so RemoveAt does not shift indices that are still to be
			// visited; at most 10 passes are made.
			int passCount = 0;
			do
			{
				for (int i = this.mergedLabels.Count - 1; i >= 0; i--)
				{
					this.RemoveLabel(i);
				}
				passCount++;
			}
			while (passCount < 10 && this.mergedLabels.Count > 0);
			Gui.Assert(this.mergedLabels.Count == 0);
		}
		this.isClearingAllLabels = false;
	}

	public void ComputeBoundingBox(ref Rect rect)
	{
		// The buttons' rectangle, offset by this label's own X and Y.
		rect.Set(this.AgeTransform.X + this.GarrisonsButtons.AgeTransform.X, this.AgeTransform.Y + this.GarrisonsButtons.AgeTransform.Y, this.GarrisonsButtons.AgeTransform.Width, this.GarrisonsButtons.AgeTransform.Height);
	}

	/// <summary>
	/// Drops members whose bounding box no longer overlaps the buttons box. Once fewer than two
	/// members remain, RemoveLabel has already emptied the group or raised EmptyMergedLabel, so the
	/// loop stops.
	/// </summary>
	public void ClearDissociatedLabels()
	{
		Rect buttonsBox = default(Rect);
		Rect labelBox = default(Rect);
		this.ComputeBoundingBox(ref buttonsBox);
		for (int i = this.mergedLabels.Count - 1; i >= 0; i--)
		{
			FleetLabel fleetLabel = this.mergedLabels[i];
			fleetLabel.ComputeBoundingBox(ref labelBox);
			if (!buttonsBox.Overlaps(labelBox))
			{
				this.RemoveLabel(i);
				if (!this.IsBound)
				{
					return;
				}
			}
		}
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		for (int i = 0; i < this.mergedLabels.Count; i++)
		{
			// The OR keeps the flag set if any member's anchor changed, and never clears it here.
			this.PositionDirty |= this.mergedLabels[i].RefreshAnchorPosition();
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Rebuilt from scratch on each refresh; Contains removes duplicate teams, so a team shared
		// by two fleets gets one row.
		this.garrisons.Clear();
		this.garrisonTeams.Clear();
		for (int i = 0; i < this.mergedLabels.Count; i++)
		{
			Fleet fleet = this.mergedLabels[i].GalaxyFleet.Fleet;
			this.garrisons.Add(fleet);
			foreach (KeyValuePair<GameEntityGUID, MinigameTeam> minigameTeam in fleet.TeamByMinigameGUID)
			{
				if (!this.garrisonTeams.Contains(minigameTeam.Value))
				{
					this.garrisonTeams.Add(minigameTeam.Value);
				}
			}
		}
		this.GarrisonsButtons.Bind(this.garrisons);
		this.GarrisonsButtons.SetupTooltip(this.CenterTooltip);
		// Reserves the rows first, then fills them through RefreshFleetMinigameTeamItem, then lays
		// them out.
		this.MinigameTeamsTable.ReserveChildren<MinigameTeam>(this.garrisonTeams.Count, this.MinigameTeamItemPrefab, "MinigameTeamItem");
		this.MinigameTeamsTable.RefreshChildrenIList<MinigameTeam>(this.garrisonTeams, new AgeTransform.RefreshTableItem<MinigameTeam>(this.RefreshFleetMinigameTeamItem));
		this.MinigameTeamsTable.ArrangeChildren(false);
	}

	protected override string GetBoundGameObjectName()
	{
		return base.GetType().ToString() + "_bound";
	}

	protected void RefreshFleetMinigameTeamItem(AgeTransform item, MinigameTeam team, int index)
	{
		FleetMinigameTeamItem component = item.GetComponent<FleetMinigameTeamItem>();
		if (component != null)
		{
			component.Refresh(team);
		}
	}
	#endregion

	#region Private methods
	private bool RefreshLabelsAnchorPosition()
	{
		bool result = false;
		for (int i = 0; i < this.mergedLabels.Count; i++)
		{
			result |= this.mergedLabels[i].RefreshAnchorPosition();
		}
		return result;
	}

	/// <summary>
	/// Result depends on how many remain: 3 members minus 1 leaves 2 and just marks the group
	/// dirty; removing another leaves 1, and RemoveAllLabels unmerges it too; reaching 0 raises
	/// EmptyMergedLabel.
	/// </summary>
	private void RemoveLabel(int index)
	{
		FleetLabel label = this.mergedLabels[index];
		this.UnmergeLabel(label);
		this.mergedLabels.RemoveAt(index);
		if (this.mergedLabels.Count == 1)
		{
			this.RemoveAllLabels();
		}
		else if (this.mergedLabels.Count == 0)
		{
			if (this.EmptyMergedLabel != null)
			{
				this.EmptyMergedLabel(this);
			}
		}
		else
		{
			this.Dirty = true;
			this.PositionDirty = true;
		}
	}

	private void UnmergeLabel(FleetLabel label)
	{
		// Only labels still bound are shown again.
		if (label.IsBound)
		{
			label.Show(true);
		}
		label.IsMerged = false;
		label.AnchorMoved -= this.FleetLabel_PositionAndSizeRefreshed;
		label.FleetUpdated -= this.FleetLabel_FleetRefreshed;
		label.LabelUnbound -= this.FleetLabel_Unbound;
		if (this.LabelUnmerged != null)
		{
			this.LabelUnmerged(label);
		}
	}

	/// <summary>
	/// For each clicked garrison, collects the member fleet that is that garrison and whose cursor
	/// target accepts selection, then selects all of them and switches to the garrison cursor with
	/// the list.
	/// </summary>
	private void OnClick(List<Garrison> garrisons)
	{
		List<GalaxyGarrison> selectedGarrisons = new List<GalaxyGarrison>();
		for (int i = 0; i < garrisons.Count; i++)
		{
			for (int j = 0; j < this.mergedLabels.Count; j++)
			{
				GalaxyFleet galaxyFleet = this.mergedLabels[j].GalaxyFleet;
				if (galaxyFleet.CursorTarget.ValidateSelection() && garrisons[i] == galaxyFleet.Fleet)
				{
					selectedGarrisons.Add(galaxyFleet);
				}
			}
		}
		if (selectedGarrisons != null)
		{
			CursorTarget[] cursorTargets = new CursorTarget[selectedGarrisons.Count];
			for (int k = 0; k < selectedGarrisons.Count; k++)
			{
				cursorTargets[k] = selectedGarrisons[k].CursorTarget;
			}
			ICursorService cursorService = Services.GetService<ICursorService>();
			Gui.AssertNotNull(cursorService);
			cursorService.SelectMultiple(cursorTargets);
			cursorService.ChangeCursor(typeof(GalaxyGarrisonCursor), new object[]
			{
				selectedGarrisons
			});
		}
	}

	private void FleetLabel_PositionAndSizeRefreshed(BaseLabel label)
	{
		if (this.SubAnchorsMoved != null)
		{
			this.SubAnchorsMoved(this);
		}
		this.PositionDirty = true;
	}

	private void FleetLabel_FleetRefreshed(BaseLabel label)
	{
		this.Dirty = true;
	}

	private void FleetLabel_Unbound(BaseLabel label)
	{
		// IndexOf finds the member that raised the event.
		this.RemoveLabel(this.mergedLabels.IndexOf((FleetLabel)label));
	}
	#endregion
}
