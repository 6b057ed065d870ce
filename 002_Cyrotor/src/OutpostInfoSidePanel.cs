/*
 * Shows an outpost colony's growth source, its automated-ship timer, incoming ship counts and
 * happiness, and lets the player pick another colony as the growth provider. Bind subscribes to
 * the system's Refreshed event, which sets Dirty, and CanBeShown refuses to show the panel while
 * nothing is bound. The change-colony click opens SystemSelectionModalWindow and hands it three
 * callbacks. IncludeColony filters the candidate list, ValidateColony explains why a colony cannot
 * emigrate, and SelectColony posts the order that changes the provider.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;

public class OutpostInfoSidePanel : SidePanel
{
	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.colonizedStarSystem;
		}
		// The setter moves the Refreshed subscription from the old system to the new one.
		// Assigning null in Unbind only detaches it.
		private set
		{
			if (this.colonizedStarSystem != null)
			{
				this.colonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
			}
			this.colonizedStarSystem = value;
			if (this.colonizedStarSystem != null)
			{
				this.colonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
			}
		}
	}

	public virtual void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public virtual void Unbind()
	{
		this.ColonizedStarSystem = null;
	}

	public override bool CanBeShown()
	{
		return base.CanBeShown() && this.ColonizedStarSystem != null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// When the population list is empty, all groups are shown. When it has any entries, only
		// the happiness group stays visible.
		if (this.ColonizedStarSystem.GetPopulationsIgnoringGrowth(true).Count == 0)
		{
			this.ShowOnlyHappiness(false);
		}
		else
		{
			this.ShowOnlyHappiness(true);
		}
		// Default tooltip. It is replaced below only by a siege or blockade reason.
		this.ShipTimerTooltip.Content = "%OutpostSideShipTimerDescription";
		if (this.ColonizedStarSystem.OutpostMigrationFlux != null)
		{
			this.GrowthSourceName.Text = this.ColonizedStarSystem.OutpostMigrationSource.LocalizedName;
			float estimatedSystemOutpostMigrationGrowthStockAtRequest = this.ColonizedStarSystem.OutpostMigrationFlux.EstimatedSystemOutpostMigrationGrowthStockAtRequest;
			this.GrowthEstimation.Text = Gui.Localize("%OutpostSideGrowthEstimationFormat", estimatedSystemOutpostMigrationGrowthStockAtRequest.ToString(0, false, false));
			// A disabled flux shows an infinite timer. Siege takes priority over a blockade of
			// either the source or this system. With neither, the default tooltip is kept.
			if (this.ColonizedStarSystem.OutpostMigrationFlux.IsDisabled)
			{
				this.ShipTimer.Text = Gui.Localize("%OutpostSideShipTimerFormat", "[infinite]");
				if (this.ColonizedStarSystem.IsUnderSiege)
				{
					this.ShipTimerTooltip.Content = Gui.FormatFailure("%OutpostSideShipTimerDescription", FailureFlags.SiegeInProgress, null, null, null);
				}
				else if (this.ColonizedStarSystem.OutpostMigrationSource.IsBeingBlockaded || this.ColonizedStarSystem.IsBeingBlockaded)
				{
					this.ShipTimerTooltip.Content = Gui.FormatFailure("%OutpostSideShipTimerDescription", FailureFlags.SystemIsBeingBlockaded, null, null, null);
				}
			}
			else
			{
				// The turn count is truncated to an integer and clamped for display. For example,
				// 2.7 shows as 2, anything below 1 shows as "0", and above 99 shows as infinite.
				int turnsBeforeShip = (int)this.ColonizedStarSystem.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest;
				if (turnsBeforeShip < 1)
				{
					this.ShipTimer.Text = Gui.Localize("%OutpostSideShipTimerFormat", "0");
				}
				else if (turnsBeforeShip > 99)
				{
					this.ShipTimer.Text = Gui.Localize("%OutpostSideShipTimerFormat", "[infinite]");
				}
				else
				{
					this.ShipTimer.Text = Gui.Localize("%OutpostSideShipTimerFormat", turnsBeforeShip);
				}
			}
		}
		else
		{
			this.GrowthSourceName.Text = "%OutpostSideNoColonyWhichProvidesGrowthTitle";
			this.ShipTimer.Text = Gui.Localize("%OutpostSideShipTimerFormat", "-");
			this.GrowthEstimation.Text = Gui.Localize("%OutpostSideGrowthEstimationFormat", "-");
		}
		int incomingShips = (int)this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.IncomingAutomatedShips);
		int maximumIncomingShips = (int)this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumIncomingAutomatedShips);
		this.ShipCount.Text = Gui.Localize("%OutpostSideShipCountFormat", incomingShips, maximumIncomingShips);
		this.HapinessGroup.Refresh<ColonizedStarSystem>(this.ColonizedStarSystem);
		this.ContentGroup.ArrangeChildren(false);
		// The panel height adds the content group's bottom margin, unlike the other side panels.
		base.AgeTransform.Height = this.ContentGroup.Height + this.ContentGroup.PixelMarginBottom;
	}

	/// <summary>
	/// Hides the outpost itself from the candidate list by comparing GUIDs.
	/// </summary>
	private bool IncludeColony(ColonizedStarSystem colony)
	{
		return colony.GUID != this.ColonizedStarSystem.GUID;
	}

	/// <summary>
	/// Reuses one shared failure list, cleared on each call. Only the first failure is described,
	/// with its localization key built from the flag and parameter. The description stays empty
	/// when the check fails without reporting any reasons.
	/// </summary>
	private bool ValidateColony(ColonizedStarSystem colony, out string failureDescription)
	{
		failureDescription = string.Empty;
		this.failureInfos.Clear();
		if (!colony.CanEmigrateToOutpost(this.ColonizedStarSystem, this.failureInfos))
		{
			if (this.failureInfos.Count > 0)
			{
				failureDescription = Gui.FormatFailure("%Failure" + this.failureInfos[0].Flag + this.failureInfos[0].Parameter + "Description", this.failureInfos[0].Flag, this.failureInfos[0].Parameter, null, null);
			}
			return false;
		}
		return true;
	}

	private void SelectColony(ColonizedStarSystem colony)
	{
		// The order is not posted if the panel was unbound or the system was destroyed while the
		// window was open.
		if (this.ColonizedStarSystem == null || this.ColonizedStarSystem.Destroyed)
		{
			return;
		}
		Order order = new OrderChangeOutpostGrowthProvider(this.ColonizedStarSystem.Empire.Index, this.ColonizedStarSystem.GUID, colony.GUID);
		// The order goes through the owning empire's client player controller.
		this.ColonizedStarSystem.Empire.PlayerControllers.Client.PostOrder(order);
	}

	private void OnClickChangeColonyCb(GameObject obj = null)
	{
		SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(true);
		window.IncludedDelegate = new SystemSelectionModalWindow.InclusionDelegate(this.IncludeColony);
		window.ValidDelegate = new SystemSelectionModalWindow.ValidationDelegate(this.ValidateColony);
		window.SelectDelegate = new SystemSelectionModalWindow.SelectionDelegate(this.SelectColony);
		// Purpose identifies this use of the shared selection window.
		window.Purpose = "OutpostGrowthProvider";
		Gui.GuiService.ShowWindow(window, false);
	}

	private void ColonizedStarSystem_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void ShowOnlyHappiness(bool isOnlyHappiness)
	{
		this.ColonyGroup.Visible = !isOnlyHappiness;
		this.TimerGroup.Visible = !isOnlyHappiness;
		this.GrowthGroup.Visible = !isOnlyHappiness;
		this.ShipCountGroup.Visible = !isOnlyHappiness;
	}

	public AgePrimitiveLabel GrowthSourceName;

	public AgePrimitiveLabel ShipTimer;

	public AgeTooltip ShipTimerTooltip;

	public AgePrimitiveLabel GrowthEstimation;

	public AgePrimitiveLabel ShipCount;

	public AgeTransform ColonyGroup;

	public AgeTransform TimerGroup;

	public AgeTransform GrowthGroup;

	public AgeTransform ShipCountGroup;

	public HappinessSidePanelItem HapinessGroup;

	private ColonizedStarSystem colonizedStarSystem;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();
}
