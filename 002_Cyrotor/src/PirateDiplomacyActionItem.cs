/*
 * Presents one diplomatic action toward a pirate empire as a panel item. Bind stores the
 * definition, both empires and a client object, and Unbind clears them. RefreshContent checks
 * prerequisites into failureInfos, hides the item on a discard reason, and otherwise fills in
 * text, cost, political impact and button state. A click may ask for confirmation before
 * StartEntityAction rechecks the action and posts the order. Results reach the client through
 * Unity SendMessage calls.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using UnityEngine;

public class PirateDiplomacyActionItem : GuiBehaviour
{
	public PirateDiplomacyActionItem()
	{
	}

	public global::Cyrotor.StaticString EntityActionDefinitionName
	{
		get
		{
			return this.PirateDiplomaticActionDefinition.Name;
		}
	}

	public Empire PlayerEmpire { get; set; }

	public PirateEmpire PirateEmpire { get; set; }

	public PirateDiplomaticActionDefinition PirateDiplomaticActionDefinition { get; private set; }

	private GameObject Client { get; set; }

	public void Bind(PirateDiplomaticActionDefinition pirateActionDefinition, PirateEmpire pirateEmpire, Empire playerEmpire, GameObject client)
	{
		this.PirateDiplomaticActionDefinition = pirateActionDefinition;
		this.PirateEmpire = pirateEmpire;
		this.PlayerEmpire = playerEmpire;
		this.Client = client;
		// Modifiers that OnClickCb starts are reset both here and in Unbind, so each binding
		// begins from the reset state.
		base.AgeTransform.ResetAllModifiers(true, false, true);
	}

	public void Unbind()
	{
		base.AgeTransform.ResetAllModifiers(true, false, true);
		this.PirateDiplomaticActionDefinition = null;
		this.PirateEmpire = null;
		this.PlayerEmpire = null;
		this.Client = null;
		this.Tooltip.ReleaseData();
	}

	public void RefreshContent()
	{
		// This runs first because it refills failureInfos, which the discard check and the tooltip
		// below both read.
		bool prerequisitesMet = this.CheckPrerequisites();
		// A discard reason hides the item entirely, rather than showing it disabled with a hint.
		if (FailureInfo.ContainsFlag("Discard", this.failureInfos))
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			base.AgeTransform.Visible = true;
			this.TitleLabel.Text = Gui.GetTitle(this.EntityActionDefinitionName);
			this.DescriptionLabel.Text = Gui.Localize(Gui.GetDescription(this.EntityActionDefinitionName));
			this.ActionImage.Image = Gui.GetTexture(this.EntityActionDefinitionName, Gui.ImageSize.Large, null);
			this.CostLabel.Text = Gui.FormatCosts(this.PirateDiplomaticActionDefinition, this.PlayerEmpire, null, null, 1f);
			// An empty cost string is replaced by the localized free-cost label.
			if (this.CostLabel.Text == string.Empty)
			{
				this.CostLabel.Text = Gui.Localize(PirateDiplomacyActionItem.FreeCostLocalization);
			}

			this.CostGroup.ArrangeChildren(false);

			this.PoliticalImpact.Bind(string.Empty, new GuiEntityAction(this.PirateDiplomaticActionDefinition, GuiEntityAction.ActionCategory.CategoryEmpireAction, null), null);
			this.PoliticalImpact.AgeTransform.ArrangeChildren(false);
			// The no-impact group is shown exactly when the impact panel ends up hidden, so this
			// must follow the Bind call.
			this.NoPoliticalImpactGroup.Visible = !this.PoliticalImpact.AgeTransform.Visible;
			this.NoPoliticalImpactGroup.ArrangeChildren(false);

			// The tooltip stays empty when there is no reason and otherwise lists the reasons.
			this.Tooltip.Content = ((this.failureInfos.Count == 0) ? string.Empty : Gui.FormatFailureInfos(this.failureInfos));
			Gui.FormatButtonHint(this.Button.AgeTransform, this.failureInfos, false);
			this.Button.Enable = prerequisitesMet;
			this.HintButton.Visible = !prerequisitesMet;
			// When prerequisites fail, the enable group's interaction state is reset after the
			// button is disabled.
			if (!prerequisitesMet)
			{
				this.EnableGroup.OnResetInteraction();
			}
		}
	}

	protected virtual void StartEntityAction()
	{
		// The context is rebuilt and checked again at click time with no failure list. If that
		// check fails, the enable group is disabled and no order is posted.
		EntityActionContext entityActionContext = this.PirateDiplomaticActionDefinition.BuildEntityActionContext(this.PlayerEmpire, new object[]
		{
			this.PirateEmpire
		});
		if (this.PirateDiplomaticActionDefinition.CanBeExecuted(this.PlayerEmpire, entityActionContext, null))
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			Game.AssertNotNull(playerControllerRepositoryService);
			Ticket ticket;
			Order order = new OrderEntityAction(this.PlayerEmpire.Index, this.PirateDiplomaticActionDefinition, this.PlayerEmpire, entityActionContext);
			// The ticket handler tells the client only once the order comes back as processed.
			playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderEntityActionProcessed));
			Gui.PlaySound(3860319225u);
		}
		else
		{
			this.EnableGroup.Enable = false;
		}
	}

	private bool CheckPrerequisites()
	{
		this.failureInfos.Clear();
		// Reasons accumulate: the client-state and home-system checks add theirs before the
		// definition's own check appends to the same list.
		if (!Gui.GuiGameWindowService.IsCurrentClientStateReady())
		{
			FailureInfo.Add(FailureFlags.NotInStateTurnMain, this.failureInfos);
		}

		DepartmentOfTheInterior departmentOfTheInterior = this.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
		Gui.AssertNotNull(departmentOfTheInterior);
		if (departmentOfTheInterior.HomeSystemNode == null)
		{
			FailureInfo.Add(FailureFlags.NoHomeSystemForAction, this.failureInfos);
		}

		EntityActionContext context = this.PirateDiplomaticActionDefinition.BuildEntityActionContext(this.PlayerEmpire, new object[]
		{
			this.PirateEmpire
		});
		// The returned boolean is ignored; success depends only on whether any reason was added,
		// here or above.
		this.PirateDiplomaticActionDefinition.CanBeExecuted(this.PlayerEmpire, context, this.failureInfos);
		if (this.failureInfos.Count > 0)
		{
			return false;
		}

		return true;
	}

	private void OnClickCb(GameObject obj = null)
	{
		base.AgeTransform.StartAllModifiers(true, false);
		EmpireActionGuiElement empireActionGuiElement = Gui.GetGuiElement(this.EntityActionDefinitionName) as EmpireActionGuiElement;
		// Confirmation is asked only when a matching empire-action GUI element exists and has a
		// non-empty confirmation message; otherwise the action starts at once.
		if (empireActionGuiElement != null && !string.IsNullOrEmpty(empireActionGuiElement.ConfirmationMessage))
		{
			Gui.GuiService.ShowMessage(Gui.Localize(empireActionGuiElement.ConfirmationMessage), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmClick), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
		}
		else
		{
			this.StartEntityAction();
		}
	}

	private void OnHintCb(GameObject obj = null)
	{
		// Nothing happens unless a hint is active on the button. The client is closed only when
		// activating the hint returns true and a client is bound.
		if (!Gui.IsHintActive(this.Button.AgeTransform))
		{
			return;
		}

		if (Gui.ActivateHint(this.Button.AgeTransform) && this.Client != null)
		{
			this.Client.SendMessage("OnCloseCb");
		}
	}

	private void OnConfirmClick(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			this.StartEntityAction();
		}
	}

	private void OnOrderEntityActionProcessed(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result == PostOrderResponse.Processed && this.Client != null)
		{
			// The item passes itself, so the client knows which action started.
			this.Client.SendMessage("OnEntityActionStartedCb", this);
		}
	}

	public static readonly global::Cyrotor.StaticString FreeCostLocalization = new global::Cyrotor.StaticString("%NegotiationModalWindowTermFreeCostTitle");

	public AgeTransform EnableGroup;

	public AgeControlButton Button;

	public AgeControlButton HintButton;

	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel DescriptionLabel;

	public AgePrimitiveImage ActionImage;

	public AgeTransform CostGroup;

	public AgePrimitiveLabel CostLabel;

	public PanelFeaturePoliticalImpact PoliticalImpact;

	public AgeTransform NoPoliticalImpactGroup;

	public AgeTooltip Tooltip;

	/// <summary>
	/// Shared by CheckPrerequisites, RefreshContent and the tooltip, and cleared and refilled on
	/// each prerequisite check.
	/// </summary>
	private readonly List<FailureInfo> failureInfos = new List<FailureInfo>();
}
