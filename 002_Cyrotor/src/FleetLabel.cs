/*
 * Shows a pole label over one galaxy fleet, with a lozenge button, privateer and camouflage icons,
 * and a row of minigame team items. Bind stores the GalaxyFleet, subscribes to its portal event
 * and to the fleet's composition, hero and empire events, binds the lozenge in group mode and
 * marks the label dirty; Unbind removes those subscriptions. Fleet events set Dirty while the
 * label is shown and always raise FleetUpdated. SpecificUpdate polls the fleet transform and
 * raises AnchorMoved after a move, which the window uses to retry merging. Automated fleets hide
 * the lozenge, pole and team table and are not mergeable.
 */
using System;
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework; 
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System.Collections.Generic;

public class FleetLabel : BaseLabelWithPole
{
	#region GuiBehaviour Members
	#endregion

	#region FleetLabel Members
	public GarrisonsLabelButton FleetLozenge;
	public AgeTooltip CenterTooltip;
	public AgeTransform PrivateersIconGroup;
	public AgePrimitiveImage PrivateersIcon;
	public AgePrimitiveImage CamouflageIcon;
	public AgeTransform MinigameTeamsTable;
	public Transform MinigameTeamItemPrefab;

	/// <summary>
	/// Last polled world position. It starts at zero and is not reset on Unbind, so the first poll
	/// after a bind reports a move unless the positions match.
	/// </summary>
	private Vector3 previousFleetPosition = Vector3.zero;
	#endregion

	#region Properties

	public GalaxyFleet GalaxyFleet { get; private set; }
	/// <summary>
	/// A label with no bound fleet, or one bound to an automated fleet, is never a merge candidate.
	/// </summary>
	public bool IsMergeable
	{
		get
		{
			return this.Fleet != null && !this.Fleet.IsAutomated;
		}
	}

	/// <summary>
	/// The window's merge logic skips labels with this set, so a label joins at most one merged
	/// group through it.
	/// </summary>
	public bool IsMerged { get; set; }

	private Fleet Fleet
	{
		get
		{
			return this.GalaxyFleet != null ? this.GalaxyFleet.Fleet : null;
		}
	}
	#endregion

	#region Public Methods

	/// <summary>
	/// GalaxyFleet is assigned first because the Fleet property and GetBoundGameObjectName read it.
	/// The galaxyFleet argument must be non-null and have a Fleet.
	/// </summary>
	public void Bind(FleetLabelsWindow client, GalaxyFleet galaxyFleet)
	{
		this.GalaxyFleet = galaxyFleet;
		this.GalaxyFleet.OnUsedPortal += this.GalaxyFleet_OnUsedPortal;
		base.Bind(client, galaxyFleet.transform);

		this.Fleet.CompositionChanged += this.Fleet_CompositionChanged;
		this.Fleet.AssignedHeroChanged += this.Fleet_AssignedHeroChanged;
		this.Fleet.EmpireChanged += this.Fleet_EmpireChanged;

		// Group mode makes the lozenge use the fleet-group tooltip even though only this one fleet
		// is bound.
		this.FleetLozenge.Bind(this.Fleet, forceGarrisonsGroup: true);

		bool isAutomated = this.Fleet.IsAutomated;
		this.FleetLozenge.AgeTransform.Visible = !isAutomated;
		this.LabelPole.Visible = !isAutomated;

		this.MinigameTeamsTable.Visible = !isAutomated;

		this.Dirty = true;
	}

	/// <summary>
	/// The null checks let Unbind run on a label that was never bound. The handlers are removed
	/// before GalaxyFleet is cleared, because Fleet is derived from it.
	/// </summary>
	public override void Unbind()
	{
		if (this.Fleet != null)
		{
			this.Fleet.CompositionChanged -= this.Fleet_CompositionChanged;
			this.Fleet.AssignedHeroChanged -= this.Fleet_AssignedHeroChanged;
			this.Fleet.EmpireChanged -= this.Fleet_EmpireChanged;
		}
		if (this.GalaxyFleet != null)
		{
			this.GalaxyFleet.OnUsedPortal -= this.GalaxyFleet_OnUsedPortal;
		}
		this.GalaxyFleet = null;
		
		this.CenterTooltip.ReleaseData();

		this.FleetLozenge.Unbind();

		this.Dirty = false;

		base.Unbind();
	}

	/// <summary>
	/// The origin is the label's own position, but the size is the lozenge's, so merge overlap
	/// tests only cover the lozenge area.
	/// </summary>
	public void ComputeBoundingBox(ref Rect rect)
	{
		rect.Set(base.AgeTransform.X, base.AgeTransform.Y, FleetLozenge.AgeTransform.Width, FleetLozenge.AgeTransform.Height);
	}

	/// <summary>
	/// Returns true, refreshes the layout and raises AnchorMoved only when the fleet transform has
	/// moved since the last call. Requires a bound GalaxyFleet.
	/// </summary>
	public bool RefreshAnchorPosition()
	{
		if (this.previousFleetPosition != this.GalaxyFleet.transform.position)
		{
			this.previousFleetPosition = this.GalaxyFleet.transform.position;
			RefreshPositionAndSize();
			if (this.AnchorMoved != null)
			{
				this.AnchorMoved(this);
			}
			return true;
		}
		return false;
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.FleetLozenge.Refresh();

		this.FleetLozenge.SetupTooltip(this.CenterTooltip);
		// The privateer and camouflage icons are shown only for the player's own fleets. The team
		// table reserves one child per TeamByMinigameGUID entry, refreshes each child from its
		// entry, then lays them out.
		this.FleetLozenge.AgeTransform.Enable = !this.GalaxyFleet.Fleet.IsAutomated;

		this.RefreshPrivateersGroup(this.Fleet.IsPrivateering && this.Fleet.Empire == Gui.PlayerEmpire);
		this.RefreshCamouflageIcon(this.Fleet.IsCamouflaged && this.Fleet.Empire == Gui.PlayerEmpire);

		this.MinigameTeamsTable.ReserveChildren(this.Fleet.TeamByMinigameGUID.Count, this.MinigameTeamItemPrefab, "MinigameTeamItem");
		this.MinigameTeamsTable.RefreshChildrenIDictionary(this.Fleet.TeamByMinigameGUID, this.RefreshFleetMinigameTeamItem);
		this.MinigameTeamsTable.ArrangeChildren(false);
	}

	protected void RefreshPrivateersGroup(bool isPrivateers)
	{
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

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		// The position is polled only while the label is visible, not hiding and not fully
		// transparent.
		if (base.Visible && !base.Hiding && base.AgeTransform.Alpha > 0f)
		{
			this.RefreshAnchorPosition();
		}
	}

	protected override string GetBoundGameObjectName()
	{
		return string.Format(base.GetType().ToString() + "_{0}_{1}", Fleet.Name, Fleet.GUID);
	}

	protected void RefreshFleetMinigameTeamItem(AgeTransform item, KeyValuePair<GameEntityGUID, MinigameTeam> kvp, int index)
	{
		var fleetMinigameTeamItem = item.GetComponent<FleetMinigameTeamItem>();
		if (fleetMinigameTeamItem != null)
		{
			fleetMinigameTeamItem.Refresh(kvp.Value);
		}
	}
	#endregion

	#region Private Methods
	#endregion

	#region  Callbacks
	public event Action<FleetLabel> FleetUpdated;
	public event Action<FleetLabel> AnchorMoved;

	/// <summary>
	/// Asserts the fleet is not automated, then selects the fleet's cursor target and switches to
	/// the garrison cursor with the GalaxyFleet as its argument.
	/// </summary>
	protected virtual void OnClickCb(GameObject obj = null)
	{
		Gui.Assert(!this.GalaxyFleet.Fleet.IsAutomated, "Cannot select Automated fleets");

		ICursorService cursorService = Services.GetService<ICursorService>();
		Gui.AssertNotNull(cursorService);
		cursorService.Select(this.GalaxyFleet.CursorTarget);
		cursorService.ChangeCursor(typeof(GalaxyGarrisonCursor), new object[]
		{
			this.GalaxyFleet
		});
	}

	/// <summary>
	/// The three fleet handlers behave alike: Dirty is set only while shown, but FleetUpdated is
	/// raised whether or not the label is shown.
	/// </summary>
	protected void Fleet_AssignedHeroChanged(object sender, EventArgs e)
	{
		if (this.Shown)
		{
			this.Dirty = true;
		}

		if (this.FleetUpdated != null)
		{
			this.FleetUpdated(this);
		}
	}

	protected void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		if (this.Shown)
		{
			this.Dirty = true;
		}

		if (this.FleetUpdated != null)
		{
			this.FleetUpdated(this);
		}
	}

	protected void Fleet_EmpireChanged(object sender, EventArgs e)
	{
		if (this.Shown)
		{
			this.Dirty = true;
		}

		if (this.FleetUpdated != null)
		{
			this.FleetUpdated(this);
		}
	}

	/// <summary>
	/// Relayouts right away on portal use without updating previousFleetPosition, so the next poll
	/// in SpecificUpdate still raises AnchorMoved.
	/// </summary>
	private void GalaxyFleet_OnUsedPortal(object sender, EventArgs e)
	{
		this.RefreshPositionAndSize();
	}
	#endregion
}
