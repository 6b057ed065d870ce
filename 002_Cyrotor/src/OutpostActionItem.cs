/*
 * Shows one outpost action as a toggle, in one of three modes chosen by Bind: a running action, an
 * action the viewing empire could start on its own system, or hidden. A running action shows its
 * remaining turns. An available action shows its final costs and is enabled only if the
 * definition's CanBeExecuted check passes. A click forwards this item to the client via
 * SendMessage as OnOutpostActionSwitchCb. Unbind clears the bound data and the tooltip.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class OutpostActionItem : GuiBehaviour
{

	public OutpostActionDefinition Definition { get; private set; }

	public OutpostAction Action { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem { get; set; }

	public void Bind(OutpostActionDefinition definition, OutpostAction action, ColonizedStarSystem colonizedStarSystem, Empire empireLooking, GameObject client)
	{
		Gui.AssertNotNull(definition);
		this.Definition = definition;
		this.Action = action;
		this.ColonizedStarSystem = colonizedStarSystem;
		this.client = client;
		this.Icon.Image = Gui.GetTexture(definition.Name, Gui.ImageSize.Small, null);
		this.Toggle.OnResetInteraction();
		// The local holds the same tooltip whose Context is set next, so the later Target and
		// Class assignments apply to it.
		AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
		base.AgeTransform.AgeTooltip.Context = this.ColonizedStarSystem;
		if (this.Action != null)
		{
			this.Toggle.State = true;
			base.AgeTransform.Visible = true;
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			// A running action stays interactive only for the initiator's empire and only during
			// its start turn. For example, StartTurn 12 with Turn 13 disables it.
			base.AgeTransform.Enable = (this.Action.Initiator.GetEmpire() == empireLooking && endTurnService.Turn == this.Action.StartTurn);
			this.ProgressSymbol.Visible = true;
			this.CostGroup.Visible = false;
			this.DurationGroup.Visible = true;
			GuiOutpostAction guiOutpostAction = new GuiOutpostAction(this.Action);
			ageTooltip.Target = guiOutpostAction;
			ageTooltip.Class = guiOutpostAction.TooltipClass;
			// The remaining turns are EndTurn minus the current turn, followed by a turn markup
			// tag.
			this.DurationLabel.Text = string.Empty + (this.Action.EndTurn - endTurnService.Turn) + "[turnColored]";
			this.DurationLabel.Visible = true;
		}
		else if (colonizedStarSystem.Empire == empireLooking)
		{
			// The shared list is cleared before CanBeExecuted fills it, so failures from an
			// earlier Bind don't carry over.
			this.failureInfos.Clear();
			base.AgeTransform.Enable = this.Definition.CanBeExecuted(colonizedStarSystem, this.failureInfos);
			// A Discard failure hides the item entirely instead of showing it disabled.
			if (FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfos))
			{
				base.AgeTransform.Visible = false;
			}
			else
			{
				this.Toggle.State = false;
				base.AgeTransform.Visible = true;
				this.DurationGroup.Visible = false;
				this.CostGroup.Visible = true;
				this.ProgressSymbol.Visible = false;
				GuiOutpostAction guiOutpostAction = new GuiOutpostAction(this.Definition, colonizedStarSystem);
				ageTooltip.Target = guiOutpostAction;
				ageTooltip.Class = guiOutpostAction.TooltipClass;
				this.CostLabel.Text = guiOutpostAction.GetFinalCostsString(colonizedStarSystem);
				AgeTransform ageTransform = this.CostLabel.AgeTransform;
				// The cost group widens to the label width plus its left and right margins, and
				// the label is offset by its left margin.
				this.CostGroup.Width = ageTransform.Width + ageTransform.PixelMarginLeft + ageTransform.PixelMarginRight;
				ageTransform.X = ageTransform.PixelMarginLeft;
			}
		}
		else
		{
			base.AgeTransform.Visible = false;
		}
	}

	public void Unbind()
	{
		this.Definition = null;
		this.Action = null;
		this.ColonizedStarSystem = null;
		base.AgeTransform.AgeTooltip.ReleaseData();
	}

	private void OnActionSwitchCb(GameObject obj = null)
	{
		this.client.SendMessage("OnOutpostActionSwitchCb", this);
	}

	public AgeControlToggle Toggle;

	public AgePrimitiveImage Icon;

	public AgeTransform CostGroup;

	public AgePrimitiveLabel CostLabel;

	public AgeTransform DurationGroup;

	public AgePrimitiveLabel DurationLabel;

	public AgeTransform ProgressSymbol;

	private GameObject client;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();
}
