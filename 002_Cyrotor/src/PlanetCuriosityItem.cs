/*
 * Shows one curiosity of a planet as a button and decides whether the player can search it now,
 * either with a fleet in orbit or from a colonized system. Bind stores the curiosity, the actor
 * and the way of interacting, and listens to the curiosity's state changes. Refresh collects the
 * reasons a search would fail. It then sets the tooltip and enabled flag, shows a lock for too
 * little expedition power, and staggers the wave animation. It also keeps the highlight target and
 * tutorial key in line with the enabled flag. Unbind releases the subscription, the highlights and
 * the tutorial key.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PlanetCuriosityItem : GuiIconAndTitle
{
	/// <summary>
	/// Chooses which branch of Refresh runs; with None neither runs, so Refresh leaves the tooltip
	/// content and the enabled flag unchanged.
	/// </summary>
	public enum CuriosityInteraction
	{
		None,
		Fleet,
		System
	}

	/// <summary>
	/// Shared by every item: each enabled refresh takes the current value as its animation slot and
	/// increments it. This class never lowers it.
	/// </summary>
	public static int CuriosityIndex;

	public AgeTransform Wave;

	public AgeTransform Lock;

	public GuiHighlightBaseTarget SearchableHighlightTarget;

	public GuiHighlightBaseTarget CuriositySpecialHighlightTarget;

	protected GuiCuriosity privateGuiCuriosity;

	private string tutorialKey;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	/// <summary>
	/// Action checked in Refresh before a fleet may search; subclasses may override it.
	/// </summary>
	public virtual EntityActionDefinition EntityActionDefinition
	{
		get
		{
			return PlanetLabelsWindow_SystemOrbital.ExpeditionActionDefinition;
		}
	}

	public GameObject Client
	{
		get;
		private set;
	}

	public PlanetCuriosityItem.CuriosityInteraction Interaction
	{
		get;
		private set;
	}

	public object Actor
	{
		get;
		private set;
	}

	/// <summary>
	/// Moves the StateChanged subscription from the old curiosity to the new one, so only one
	/// curiosity ever refreshes this item; setting null just detaches.
	/// </summary>
	public GuiCuriosity GuiCuriosity
	{
		get
		{
			return this.privateGuiCuriosity;
		}
		set
		{
			if (this.privateGuiCuriosity != null)
			{
				this.privateGuiCuriosity.Curiosity.StateChanged -= new EventHandler(this.Curiosity_StateChanged);
			}
			this.privateGuiCuriosity = value;
			if (this.privateGuiCuriosity != null)
			{
				this.privateGuiCuriosity.Curiosity.StateChanged += new EventHandler(this.Curiosity_StateChanged);
			}
		}
	}

	public virtual void Bind(Curiosity curiosity, GameObject client, PlanetCuriosityItem.CuriosityInteraction interaction, object actor, bool highlight = false, GuiValueController valueController = null)
	{
		base.Bind(valueController);
		this.GuiCuriosity = new GuiCuriosity(curiosity);
		this.Client = client;
		this.Interaction = interaction;
		this.Actor = actor;
		// The special highlight is aimed at the curiosity's name only when the caller asks for it
		// and the target is assigned.
		if (this.CuriositySpecialHighlightTarget != null && highlight)
		{
			this.CuriositySpecialHighlightTarget.Specify(this.GuiCuriosity.Curiosity.Name);
		}
	}

	/// <summary>
	/// Starts from a neutral look each time (no failures, no lock, icon shown), so the branches
	/// below only add to it.
	/// </summary>
	public virtual void Refresh()
	{
		if (this.Title != null)
		{
			this.Title.Text = this.privateGuiCuriosity.Title;
		}
		this.failureInfos.Clear();
		this.Tooltip.Class = this.privateGuiCuriosity.TooltipClass;
		this.Tooltip.Target = this.privateGuiCuriosity;
		if (this.Lock != null)
		{
			this.Lock.Visible = false;
		}
		if (this.Icon != null)
		{
			this.Icon.Visible = true;
		}
		if (this.Interaction == PlanetCuriosityItem.CuriosityInteraction.Fleet)
		{
			Fleet fleet = this.Actor as Fleet;
			// With no usable fleet, the failures are still collected for the player's empire
			// without a fleet, and the missing-fleet reason is added, so the tooltip lists every
			// reason.
			if (fleet == null || fleet.Destroyed)
			{
				this.privateGuiCuriosity.Curiosity.CanBeSearched(Gui.PlayerEmpire, null, this.failureInfos);
				FailureInfo.Add(FailureFlags.FleetNoneAppropriateInOrbit, this.failureInfos);
				this.ShowLockIfNeeded();
				this.Tooltip.Content = Gui.FormatFailureInfos("%PlanetCuriosityInteractionFleetDescription", this.failureInfos);
				base.AgeTransform.Enable = false;
			}
			else
			{
				Gui.AssertNotNull(this.EntityActionDefinition);
				IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
				// Looks for a colonized system of the fleet's own empire at the fleet's node. A
				// search already queued there blocks the fleet too.
				ColonizedStarSystem colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(fleet.Empire, fleet.NodePosition);
				if (colonizedStarSystem != null && this.IsCuriosityQueued(colonizedStarSystem))
				{
					this.Tooltip.Content = Gui.FormatFailure("%PlanetCuriosityInteractionSystemDescription", FailureFlags.ConstructionAlreadyQueued, null, null);
					base.AgeTransform.Enable = false;
				}
				else if (this.privateGuiCuriosity.Curiosity.CanBeSearched(fleet.Empire, fleet, this.failureInfos) && this.EntityActionDefinition.CanBeExecuted(fleet, this.failureInfos))
				{
					this.Tooltip.Content = "%PlanetCuriosityInteractionFleetDescription";
					base.AgeTransform.Enable = true;
				}
				else
				{
					this.ShowLockIfNeeded();
					this.Tooltip.Content = Gui.FormatFailureInfos("%PlanetCuriosityInteractionFleetDescription", this.failureInfos);
					base.AgeTransform.Enable = false;
				}
			}
		}
		else if (this.Interaction == PlanetCuriosityItem.CuriosityInteraction.System)
		{
			// Starts disabled with an empty tooltip, so an actor that is not a colonized system,
			// or a system in any other state, stays disabled.
			this.Tooltip.Content = string.Empty;
			base.AgeTransform.Enable = false;
			ColonizedStarSystem actorSystem = this.Actor as ColonizedStarSystem;
			if (actorSystem != null)
			{
				if (actorSystem.State == StarSystemState.Colony)
				{
					this.failureInfos.Clear();
					if (!this.privateGuiCuriosity.Curiosity.CanBeSearched(actorSystem.Empire, null, this.failureInfos))
					{
						this.ShowLockIfNeeded();
						this.Tooltip.Content = Gui.FormatFailureInfos("%PlanetCuriosityInteractionSystemDescription", this.failureInfos);
						base.AgeTransform.Enable = false;
					}
					else
					{
						if (this.IsCuriosityQueued(actorSystem))
						{
							this.Tooltip.Content = Gui.FormatFailure("%PlanetCuriosityInteractionSystemDescription", FailureFlags.ConstructionAlreadyQueued, null, null);
							base.AgeTransform.Enable = false;
						}
						else
						{
							this.Tooltip.Content = "%PlanetCuriosityInteractionSystemDescription";
							base.AgeTransform.Enable = true;
						}
					}
					// The cost shown is that of the best expedition definition for the player's
					// empire, priced for this system. It stays empty when there is none.
					PlanetCuriosityExpeditionDefinition bestPlanetCuriosityExpeditionDefinition = this.GuiCuriosity.Curiosity.GetBestPlanetCuriosityExpeditionDefinition(Gui.PlayerEmpire);
					if (bestPlanetCuriosityExpeditionDefinition != null)
					{
						IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(bestPlanetCuriosityExpeditionDefinition);
						this.GuiCuriosity.ConstructionCost = guiConstructible.GetFinalCostsString(actorSystem);
					}
					else
					{
						this.GuiCuriosity.ConstructionCost = string.Empty;
					}
				}
				else if (actorSystem.State == StarSystemState.Outpost)
				{
					// An outpost can never search; it only lists the failure reasons found by
					// CanBeSearched.
					this.privateGuiCuriosity.Curiosity.CanBeSearched(actorSystem.Empire, null, this.failureInfos);
					this.ShowLockIfNeeded();
					this.Tooltip.Content = Gui.FormatFailureInfos("%PlanetCuriosityInteractionSystemDescription", this.failureInfos);
					base.AgeTransform.Enable = false;
				}
			}
		}
		if (this.Wave != null)
		{
			this.Wave.Visible = base.AgeTransform.Enable;
			if (this.Wave.Visible)
			{
				AgeModifierSet ageFirstModifierSet = this.Wave.AgeFirstModifierSet;
				for (int i = 0; i < ageFirstModifierSet.ModifierItems.Length; i++)
				{
					// Item slots are 0.2 seconds apart: the item that takes index 3 starts its
					// wave after 0.6 seconds.
					ageFirstModifierSet.ModifierItems[i].StartDelay = 0.2f * CuriosityIndex;
				}
				PlanetCuriosityItem.CuriosityIndex++;
				ageFirstModifierSet.StartModifiers(true);
			}
		}
		// Registers or unregisters only when the current state differs from the enabled flag, so
		// repeated refreshes do not register twice.
		if (this.SearchableHighlightTarget != null && this.SearchableHighlightTarget.IsRegistered != base.AgeTransform.Enable)
		{
			if (base.AgeTransform.Enable)
			{
				this.SearchableHighlightTarget.Register();
			}
			else
			{
				this.SearchableHighlightTarget.Unregister();
			}
		}
		if (base.AgeTransform.Enable)
		{
			// The key is built from the client object's name, for example a client named
			// SystemPanel gives SystemPanel_CuriosityButton. It is added once and kept while the
			// button stays enabled.
			if (string.IsNullOrEmpty(this.tutorialKey) && this.Client != null)
			{
				ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
				Gui.AssertNotNull(tutorialManagementService);
				this.tutorialKey = string.Format("{0}_CuriosityButton", this.Client.name);
				tutorialManagementService.AddKey(this.tutorialKey);
			}
		}
		else if (!string.IsNullOrEmpty(this.tutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			tutorialManagementService.RemoveKey(this.tutorialKey);
			this.tutorialKey = null;
		}
	}

	public override void Unbind()
	{
		if (this.CuriositySpecialHighlightTarget != null)
		{
			this.CuriositySpecialHighlightTarget.Unregister();
		}
		if (this.SearchableHighlightTarget != null)
		{
			this.SearchableHighlightTarget.Unregister();
		}
		this.Actor = null;
		this.Client = null;
		// Setting the property to null also detaches the StateChanged handler.
		this.GuiCuriosity = null;
		this.Tooltip.ReleaseData();
		if (!string.IsNullOrEmpty(this.tutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			tutorialManagementService.RemoveKey(this.tutorialKey);
			this.tutorialKey = null;
		}
		base.Unbind();
	}

	/// <summary>
	/// Only the first failure that cannot be ignored is checked. If it is low fleet or empire
	/// expedition power, the lock replaces the icon; any other first reason leaves them as they
	/// are.
	/// </summary>
	private void ShowLockIfNeeded()
	{
		if (this.Lock != null)
		{
			foreach (FailureInfo failureInfo in this.failureInfos)
			{
				if (!failureInfo.IsIgnorable)
				{
					if (failureInfo.Flag == FailureFlags.FleetExpeditionPowerTooLow || failureInfo.Flag == FailureFlags.EmpireExpeditionPowerTooLow)
					{
						this.Lock.Visible = true;
						if (this.Icon != null)
						{
							this.Icon.Visible = false;
						}
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns true when a pending construction in the system's queue is an expedition aimed at
	/// this same curiosity, compared with ==. A system with no queue gives false.
	/// </summary>
	private bool IsCuriosityQueued(ColonizedStarSystem colonizedStarSystem)
	{
		DepartmentOfIndustry agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
		ConstructionQueue constructionQueue = agency.GetConstructionQueue(colonizedStarSystem);
		if (constructionQueue != null)
		{
			foreach (Construction construction in constructionQueue.PendingConstructions)
			{
				PlanetCuriosityExpeditionContext planetCuriosityExpeditionContext = construction.ConstructionContext as PlanetCuriosityExpeditionContext;
				if (planetCuriosityExpeditionContext != null && planetCuriosityExpeditionContext.Curiosity == this.privateGuiCuriosity.Curiosity)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Forwards the click to the client object through Unity's SendMessage, passing this item to
	/// its OnExploreCuriosity method.
	/// </summary>
	private void OnExploreCuriosityCb()
	{
		if (this.Client != null)
		{
			this.Client.SendMessage("OnExploreCuriosity", this);
		}
	}

	private void Curiosity_StateChanged(object sender, EventArgs e)
	{
		this.Refresh();
	}
}
