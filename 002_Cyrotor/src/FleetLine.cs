/*
 * Displays one garrison as a line in a fleet list. A hangar is shown as a system line and any
 * other garrison as a fleet line. Bind wraps the garrison in a GuiGarrison, whose property setter
 * subscribes to the garrison's composition, refresh and descriptor events. Each of those events
 * redraws the line through Refresh. Bind also subscribes to cursor changes, anchors the tooltips
 * to the client and registers a tutorial key; Unbind undoes these steps. In god mode, the toggle
 * and icon callbacks change ship health, movement, action points and experience directly.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Input = Cyrotor.Unity.Input.Input;

public class FleetLine : GuiBehaviour
{
	public AgeControlToggle SelectionToggle;

	public AgePrimitiveImage SystemIcon;

	public AgePrimitiveLabel SystemNameLabel;

	public AgePrimitiveImage FleetIcon;

	public AgePrimitiveLabel FleetNameLabel;

	public AgeTransform CommandPointsGroup;

	public AgePrimitiveImage CommandPointsIcon;

	public AgePrimitiveLabel CommandPointsLabel;

	public AgeTransform EmptyMovementsGroup;

	public AgeTransform MovementPointsGroup;

	public AgePrimitiveLabel MovementPointsLabel;

	public AgePrimitiveImage MovementPointsIcon;

	public AgePrimitiveImage HealthGaugeIcon;

	public AgePrimitiveImage HealthGaugeImage;

	public AgePrimitiveImage ActionPointIcon;

	public AgeTooltip FleetTooltip;

	public AgeModifierSet BackgroundModifier;

	public AgeModifierSetTemplate SystemTemplate;

	public AgeModifierSetTemplate FleetTemplate;

	/// <summary>
	/// Row heights for fleet and hangar lines. Refresh multiplies them by the current upscale
	/// factor.
	/// </summary>
	private const float FleetHeight = 26f;

	private const float SystemHeight = 22f;

	public static readonly string ShipRolePrivateer = "ShipRolePrivateer";

	public static readonly string ShipRoleDefault = "ShipRoleDefault";

	private GuiHighlightBaseTarget[] highlightTargets;

	private GameObject client;

	private GuiGarrison privateGuiGarrison;

	private string tutorialKey;

	/// <summary>
	/// The setter always unsubscribes the previous garrison's three events before it stores and
	/// subscribes the new one. Setting null only unsubscribes.
	/// </summary>
	public GuiGarrison GuiGarrison
	{
		get
		{
			return this.privateGuiGarrison;
		}
		private set
		{
			if (this.privateGuiGarrison != null)
			{
				this.privateGuiGarrison.Garrison.CompositionChanged -= new EventHandler(this.Garrison_CompositionChanged);
				this.privateGuiGarrison.Garrison.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Garrison_Refreshed);
				this.privateGuiGarrison.Garrison.DescriptorCollectionChanged -= new CollectionChangeEventHandler(this.Garrison_DescriptorCollectionChanged);
			}
			this.privateGuiGarrison = value;
			if (this.privateGuiGarrison != null)
			{
				this.privateGuiGarrison.Garrison.CompositionChanged += new EventHandler(this.Garrison_CompositionChanged);
				this.privateGuiGarrison.Garrison.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Garrison_Refreshed);
				this.privateGuiGarrison.Garrison.DescriptorCollectionChanged += new CollectionChangeEventHandler(this.Garrison_DescriptorCollectionChanged);
			}
		}
	}

	public FleetLine()
	{
	}

	/// <summary>
	/// Counts only the ships that are not already in this garrison. The result must stay below 6.
	/// For example, 4 ships plus a list of 3, one of which is already here, give 4 + 2 = 6, so the
	/// answer is false.
	/// </summary>
	public bool CanAcceptAdditionnalShips(List<Ship> ships)
	{
		int shipsCount = 0;
		for (int i = 0; i < ships.Count; i++)
		{
			if (ships[i].Garrison != this.GuiGarrison.Garrison)
			{
				shipsCount++;
			}
		}
		return this.GuiGarrison.Garrison.Ships.Count + shipsCount < 6;
	}

	public void Bind(Garrison garrison, GameObject client, bool wasInPreviousGarrison)
	{
		this.GuiGarrison = new GuiGarrison(garrison);
		this.client = client;
		ICursorService cursorService = Services.GetService<ICursorService>();
		// Each Bind adds one CursorChanged handler and each Unbind removes one, so the two calls
		// are meant to come in pairs.
		cursorService.CursorChanged += new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		bool godMode = GodGalaxyCursor.IsGuiInGodMode();
		this.MovementPointsGroup.Enable = godMode;
		this.ActionPointIcon.AgeTransform.Enable = godMode;
		AgeTransform component = client.GetComponent<AgeTransform>();
		this.SystemIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.FleetIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.MovementPointsIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.CommandPointsIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.HealthGaugeIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.ActionPointIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.FleetTooltip.Class = this.GuiGarrison.TooltipClass;
		this.FleetTooltip.Content = this.GuiGarrison.Name;
		this.FleetTooltip.Target = this.GuiGarrison;
		this.FleetTooltip.Context = this.GuiGarrison.DisplayedEmpire;
		// Highlights are set only when the line did not already show this garrison. The first
		// target gets the localized name. A second target, if present, gets "Hangar" or
		// "AllFleets".
		if (!wasInPreviousGarrison)
		{
			if (this.highlightTargets == null)
			{
				this.highlightTargets = base.GetComponents<GuiHighlightBaseTarget>();
				if (this.highlightTargets == null)
				{
					this.highlightTargets = new GuiHighlightBaseTarget[0];
				}
			}
			if (this.highlightTargets != null && this.highlightTargets.Length > 0)
			{
				this.highlightTargets[0].Specify(this.GuiGarrison.LocalizedName);
				if (this.highlightTargets.Length > 1)
				{
					this.highlightTargets[1].Specify((garrison is Hangar ? "Hangar" : "AllFleets"));
				}
			}
		}
		// The key combines the client's name with the line kind. It is re-registered only when it
		// differs from the key held now, after the old key is removed.
		string key = (garrison is Hangar ? string.Format("{0}_HangarLineItem", client.name) : string.Format("{0}_FleetLineItem", client.name));
		if (key != this.tutorialKey)
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			if (!string.IsNullOrEmpty(this.tutorialKey))
			{
				tutorialManagementService.RemoveKey(this.tutorialKey);
			}
			this.tutorialKey = key;
			if (!string.IsNullOrEmpty(this.tutorialKey))
			{
				tutorialManagementService.AddKey(this.tutorialKey);
			}
		}
		this.Refresh();
	}

	public void Unbind(bool wasInPreviousGarrison)
	{
		// Highlights are unregistered only when the next binding will not keep the same garrison,
		// mirroring the check in Bind.
		if (this.highlightTargets != null && !wasInPreviousGarrison)
		{
			for (int i = 0; i < this.highlightTargets.Length; i++)
			{
				this.highlightTargets[i].Unregister();
			}
		}
		ICursorService cursorService = Services.GetService<ICursorService>();
		cursorService.CursorChanged -= new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		this.FleetTooltip.ReleaseData();
		this.GuiGarrison = null;
		this.client = null;
		if (!string.IsNullOrEmpty(this.tutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			tutorialManagementService.RemoveKey(this.tutorialKey);
			this.tutorialKey = null;
		}
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		bool godMode = GodGalaxyCursor.IsGuiInGodMode();
		this.MovementPointsGroup.Enable = godMode;
		this.ActionPointIcon.AgeTransform.Enable = godMode;
	}

	private void Garrison_CompositionChanged(object sender, EventArgs e)
	{
		this.Refresh();
	}

	private void Garrison_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Refresh();
	}

	private void Garrison_Refreshed(object sender)
	{
		this.Refresh();
	}

	private void OnActionPointCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode() && this.GuiGarrison.Garrison != null)
		{
			// With Ctrl held, every ship's action point stock is set to 0; otherwise it is set to
			// 1. The garrison is refreshed after the ships.
			int actionPoints = (Input.IsControlKeyDown() ? 0 : 1);
			foreach (Ship ship in this.GuiGarrison.Garrison.ShipsIncludingHero)
			{
				ship.SetPropertyBaseValue(SimulationProperties.Garrison.ActionPointStock, (float)actionPoints);
				ship.Refresh(false);
			}
			this.GuiGarrison.Garrison.Refresh(false);
		}
	}

	private void OnMiddleToggleCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode() && this.GuiGarrison.Garrison != null && this.GuiGarrison.Garrison.Ships != null)
		{
			Garrison garrison = this.GuiGarrison.Garrison;
			if (garrison.HeroShip != null && garrison.HeroShip.Hero != null)
			{
				// The hero gets the gap between its next-level requirement and its current
				// experience, and so does each ship below.
				garrison.HeroShip.Hero.SetExperience(garrison.HeroShip.Hero.NextLevelRequestedExperience - garrison.HeroShip.Hero.Experience);
			}
			foreach (Ship ship in this.GuiGarrison.Garrison.ShipsIncludingHero)
			{
				ship.AddExperience(ship.NextLevelRequestedExperience - ship.Experience);
			}
		}
	}

	private void OnMovementPointsCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode() && this.GuiGarrison.Garrison != null && this.GuiGarrison.Garrison.Ships != null)
		{
			foreach (Ship ship in this.GuiGarrison.Garrison.ShipsIncludingHero)
			{
				// Shift raises maximum movement to 998 and clears spent movement. A plain click
				// clears spent movement only. Ctrl sets spent movement equal to the maximum.
				if (Input.IsShiftKeyDown())
				{
					ship.SetPropertyBaseValue(SimulationProperties.Ship.MaximumMovement, 998f);
					ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
				}
				else if (!Input.IsControlKeyDown())
				{
					ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
				}
				else
				{
					float maximumMovement = ship.GetPropertyValue(SimulationProperties.Ship.MaximumMovement);
					ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, maximumMovement);
				}
				ship.Refresh(false);
			}
			this.Refresh();
		}
	}

	private void OnToggleCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			// The client is always notified, whether or not god mode is on.
			this.client.SendMessage("OnToggleFleetLine", this);
		}
		if (GodGalaxyCursor.IsGuiInGodMode() && this.GuiGarrison.Garrison != null && this.GuiGarrison.Garrison.Ships != null)
		{
			DepartmentOfDefense departmentOfDefense = this.GuiGarrison.Empire.GetAgency<DepartmentOfDefense>();
			foreach (Ship ship in this.GuiGarrison.Garrison.ShipsIncludingHero)
			{
				float healthRatio = ship.Health / ship.MaximumHealth;
				// Ctrl lowers the health ratio by a quarter and a plain click raises it. For
				// example, a ship at 0.25 with Ctrl held reaches 0 and is destroyed.
				float delta = (Input.IsControlKeyDown() ? -0.25f : 0.25f);
				healthRatio = healthRatio + delta;
				if (healthRatio <= 0f)
				{
					departmentOfDefense.DestroyShip(ship, true, true, true, -1, false);
				}
				else
				{
					ship.SetHealth(healthRatio + delta);
				}
			}
		}
	}

	private void Refresh()
	{
		// Nothing is drawn until a garrison with a simulation object is bound.
		if (this.GuiGarrison == null || this.GuiGarrison.Garrison == null || this.GuiGarrison.Garrison.SimulationObject == null)
		{
			return;
		}
		bool isHangar = this.GuiGarrison.Garrison is Hangar;
		this.BackgroundModifier.Template = (isHangar ? this.SystemTemplate : this.FleetTemplate);
		base.AgeTransform.Height = (isHangar ? 22f * AgeUtils.CurrentUpscaleFactor() : 26f * AgeUtils.CurrentUpscaleFactor());
		this.SystemIcon.Visible = isHangar;
		this.SystemNameLabel.Visible = isHangar;
		this.FleetIcon.Visible = !isHangar;
		this.FleetNameLabel.Visible = !isHangar;
		this.EmptyMovementsGroup.Visible = isHangar;
		this.MovementPointsGroup.Visible = !isHangar;
		this.CommandPointsIcon.AgeTransform.AgeTooltip.Content = (isHangar ? "%FleetLineHangarCommandDescription" : "%FleetLineFleetCommandDescription");
		this.HealthGaugeIcon.AgeTransform.AgeTooltip.Content = (isHangar ? "%FleetLineHangarHealthDescription" : "%FleetLineFleetHealthDescription");
		this.ActionPointIcon.Visible = !isHangar;
		if (this.FleetIcon.Visible)
		{
			if (this.GuiGarrison.Fleet == null || !this.GuiGarrison.Fleet.IsPrivateering)
			{
				// A fleet with exactly one ship shows that ship's role icon, and any other count
				// shows the default role. A privateering fleet always shows the privateer icon.
				this.FleetIcon.Image = (this.GuiGarrison.Garrison.ShipsCount != 1 ? Gui.GetTexture(FleetLine.ShipRoleDefault, Gui.ImageSize.Small, null) : Gui.GetTexture(new GuiShip(this.GuiGarrison.Garrison.Ships[0]).Role, Gui.ImageSize.Small, null));
			}
			else
			{
				this.FleetIcon.Image = Gui.GetTexture(FleetLine.ShipRolePrivateer, Gui.ImageSize.Small, null);
			}
		}
		if (isHangar)
		{
			// This placeholder stays unless the hangar has a game node, whose localized name then
			// replaces it.
			this.SystemNameLabel.Text = "%HangarTitle";
			Hangar hangar = this.GuiGarrison.Garrison as Hangar;
			if (hangar != null)
			{
				GameNode gameNode = hangar.GetGameNode();
				if (gameNode != null)
				{
					this.SystemNameLabel.Text = gameNode.LocalizedName;
				}
			}
		}
		else
		{
			this.FleetNameLabel.Text = this.GuiGarrison.Title;
			this.MovementPointsLabel.Text = string.Concat(this.GuiGarrison.MovementPoints.ToString(0, false, false), "/", this.GuiGarrison.MaximumMovementPoints.ToString(0, false, false));
		}
		if (isHangar)
		{
			// Hangars show only the command point count. Fleets show current over maximum.
			this.CommandPointsLabel.Text = this.GuiGarrison.CommandPoints.ToString();
		}
		else
		{
			this.CommandPointsLabel.Text = string.Concat(this.GuiGarrison.CommandPoints.ToString(0, false, false), "/", this.GuiGarrison.MaximumCommandPoints.ToString(0, false, false));
		}
		// A garrison with no maximum health counts as full. Otherwise the percentage is clamped to
		// the range 0–100.
		float healthPercent = (this.GuiGarrison.MaximumHealth <= 0f ? 100f : Mathf.Clamp(100f * this.GuiGarrison.Health / this.GuiGarrison.MaximumHealth, 0f, 100f));
		// The gauge is cut from the top, so at 60% health the top 40% is empty.
		this.HealthGaugeImage.AgeTransform.PercentTop = 100f - healthPercent;
		// Dividing by 101 keeps the index in the range 0–4 even at 100%. For example, 100% gives
		// floor(4.95) = 4, 20% gives 0 and 21% gives 1.
		int colorIndex = Mathf.FloorToInt(5f * healthPercent / 101f);
		this.HealthGaugeImage.TintColor = Gui.GetColor(string.Concat("ColorLife", colorIndex), false);
		if (!isHangar)
		{
			float actionPointStock = this.GuiGarrison.Garrison.GetPropertyValue(SimulationProperties.Garrison.ActionPointStock);
			// A fleet with less than one action point shows a dimmed icon with the "none" tooltip,
			// and the method returns here.
			if (actionPointStock < 1f)
			{
				this.ActionPointIcon.AgeTransform.Alpha = 0.25f;
				this.ActionPointIcon.AgeTransform.AgeTooltip.Content = "%FleetLineActionPointNoneDescription";
				return;
			}
			this.ActionPointIcon.AgeTransform.Alpha = 1f;
			this.ActionPointIcon.AgeTransform.AgeTooltip.Content = "%FleetLineActionPointAvailableDescription";
		}
	}
}
