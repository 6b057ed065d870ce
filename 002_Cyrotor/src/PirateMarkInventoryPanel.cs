/*
 * Shows the pirate mark item for the inspected empire in one of three looks, chosen on each
 * Refresh. An active mark in its Main state shows the targeted system, its remaining turns, a
 * show-location button and a running animation. While the cursor service's current cursor is a
 * PirateMarkCursor, the panel shows a targeting look. Otherwise the item is enabled and can be
 * clicked. Bind must set an empire before Refresh changes anything, and Load must run first
 * because the non-active branch and the click callback read the cursor service it fetches.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.UI;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class PirateMarkInventoryPanel : GuiPanel
{
	/// <summary>
	/// Null after Unbind; in that case Refresh returns early and the widgets keep whatever state
	/// they last had.
	/// </summary>
	public Empire InspectedEmpire { get; private set; }

	/// <summary>
	/// Set only by Refresh, so it keeps its previous value when Refresh returns early;
	/// OnShowLocationCb reads it.
	/// </summary>
	public AttackSystemPirateDiplomaticAction ActivePirateMark { get; private set; }

	/// <summary>
	/// Only stores the empire; the widgets change at the next Refresh.
	/// </summary>
	public void Bind(Empire inspectedEmpire)
	{
		this.InspectedEmpire = inspectedEmpire;
	}

	public void Unbind()
	{
		this.InspectedEmpire = null;
	}

	public override void Load()
	{
		base.Load();
		// Cleared again in Unload; the non-active branch of Refresh and OnClickPirateMarkCb call
		// into it without a null check.
		this.cursorService = Services.GetService<ICursorService>();
		Gui.ConfigureLabelAnimatedDots(this.AnimatedTargetingSystemLabel, "%PirateMarkPanelTargetingSystemTitle", true);
	}

	public override void Unload()
	{
		this.cursorService = null;
		base.Unload();
	}

	protected override void Refresh()
	{
		base.Refresh();
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		if (this.InspectedEmpire == null || piratesManagementService == null)
		{
			return;
		}
		this.ActivePirateMark = piratesManagementService.GetActivePirateMark(this.InspectedEmpire.Index);
		// A mark in any state other than Main is handled the same way as having no mark at all.
		if (this.ActivePirateMark != null && this.ActivePirateMark.State == EntityActionState.Main)
		{
			this.TargetSystemLabel.Visible = false;
			this.TargetedSystemLabelGroup.Visible = true;
			this.AnimatedTargetingSystemLabel.AgeTransform.Visible = false;
			// The item is disabled without fading, so it keeps its normal look while the mark is
			// running.
			this.PirateMarkItem.FadeOnDisable = false;
			this.PirateMarkItem.Enable = false;
			this.ShowLocationButton.Visible = true;
			this.ActiveMarkAnimation.Visible = true;
			// The check keeps repeated refreshes from calling StartAllModifiers again while the
			// animation is already playing.
			if (!this.ActiveMarkAnimation.ModifiersRunning)
			{
				this.ActiveMarkAnimation.StartAllModifiers(true, false);
			}
			// The code below uses the node's name directly, so the mark's context is assumed to be
			// a star system node.
			EntityActionContext_StarSystemNode entityActionContext_StarSystemNode = this.ActivePirateMark.Context as EntityActionContext_StarSystemNode;
			Gui.AssertNotNull(entityActionContext_StarSystemNode);
			this.TargetedSystemLabel.Text = Gui.Localize("%PirateMarkPanelTargetedSystemTitle", new object[]
			{
				Gui.HighlightText(entityActionContext_StarSystemNode.StarSystemNode.LocalizedName)
			});
			// With RemainingTurns 3, this gives the highlighted text "3" followed by the "[turn]"
			// tag.
			this.TargetedSystemRemainingTurnsLabel.Text = string.Format("{0}[turn]", Gui.HighlightText(this.ActivePirateMark.RemainingTurns.ToString()));
			// Re-arranged after both texts change, because their widths depend on the system name
			// and the turn count.
			this.TargetedSystemLabelGroup.ArrangeChildren(false);
			this.PirateMarkItem.AgeTooltip.Content = Gui.Localize("%PirateMarkPanelTargetedSystemDescription", new object[]
			{
				Gui.HighlightText(entityActionContext_StarSystemNode.StarSystemNode.LocalizedName)
			});
		}
		else
		{
			this.TargetedSystemLabelGroup.Visible = false;
			this.ShowLocationButton.Visible = false;
			this.PirateMarkItem.FadeOnDisable = true;
			this.ActiveMarkAnimation.Visible = false;
			if (this.ActiveMarkAnimation.ModifiersRunning)
			{
				this.ActiveMarkAnimation.ResetAllModifiers(true, false, true);
			}
			// The targeting look applies after OnClickPirateMarkCb has switched the cursor: the
			// item is disabled so it cannot be clicked again, and the animated-dots label replaces
			// the plain label.
			if (this.cursorService.CurrentCursor is PirateMarkCursor)
			{
				this.PirateMarkItem.Enable = false;
				this.TargetSystemLabel.Visible = false;
				this.AnimatedTargetingSystemLabel.AgeTransform.Visible = true;
				this.PirateMarkItem.AgeTooltip.Content = Gui.Localize("%PirateMarkPanelTargetingSystemDescription", new object[0]);
			}
			else
			{
				// Idle look: the item is clickable and the static target label is shown.
				this.PirateMarkItem.Enable = true;
				this.TargetSystemLabel.Visible = true;
				this.AnimatedTargetingSystemLabel.AgeTransform.Visible = false;
				this.PirateMarkItem.AgeTooltip.Content = Gui.Localize("%PirateMarkPanelTargetSystemDescription", new object[0]);
			}
		}
	}

	private void OnClickPirateMarkCb(GameObject sender = null)
	{
		// Only the cursor changes here; the panel switches to its targeting look at its next
		// Refresh.
		this.cursorService.ChangeCursor(typeof(PirateMarkCursor), new object[0]);
	}

	private void OnShowLocationCb(GameObject sender = null)
	{
		// The show-location button is made visible only in the active-mark branch of Refresh, so
		// this callback reads ActivePirateMark without a null check.
		EntityActionContext_StarSystemNode entityActionContext_StarSystemNode = this.ActivePirateMark.Context as EntityActionContext_StarSystemNode;
		Gui.AssertNotNull(entityActionContext_StarSystemNode);
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(entityActionContext_StarSystemNode.StarSystemNode);
		Gui.PlaySound(4244732026u);
	}

	public AgeTransform PirateMarkItem;

	public AgePrimitiveLabel TargetSystemLabel;

	public AgeTransform TargetedSystemLabelGroup;

	public AgePrimitiveLabel TargetedSystemLabel;

	public AgePrimitiveLabel TargetedSystemRemainingTurnsLabel;

	public AgeModifierSet AnimatedTargetingSystemLabel;

	public AgeTransform ShowLocationButton;

	public AgeTransform ActiveMarkAnimation;

	private ICursorService cursorService;

	public static readonly StaticString PirateMarksStockPropertyName = "PirateMarksStock";

	public static readonly StaticString ActivePirateMarksPropertyName = "ActivePirateMarks";
}
