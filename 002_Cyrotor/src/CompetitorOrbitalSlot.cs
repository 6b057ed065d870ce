/*
 * Shows one player's ready state in the in-game player strip as a tinted icon with a tooltip, and
 * lets a click on the slot prefill a whisper command in the chat. Bind caches the player, its GUI
 * empire wrapper, the end-turn window and the chat panel, then calls Refresh. Refresh recomputes
 * the player state from whether the AIs are ready, and from that state sets which icon shows, the
 * tooltip text and whether the button is enabled. Unbind clears the player references, so Refresh
 * only works between Bind and the next Unbind.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CompetitorOrbitalSlot : GuiBehaviour
{
	private EndTurnWindow endTurnWindow;
	private InGameChatPanel chatPanel;

	public AgePrimitiveImage UnreadyIcon;
	public AgePrimitiveImage ReadyIcon;
	public AgeTooltip Tooltip;

	public AgeModifierSet BlinkingModifierSet;
	public AgeControlButtonRadial SlotButton;

	public Player Player { get; private set; }

	public GuiEmpire GuiEmpire { get; private set; }

	public void Bind(Player player, AgeTransform anchor)
	{
		this.Player = player;
		this.GuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Player.Empire);

		this.Tooltip.Anchor = anchor;
		this.endTurnWindow = Gui.GuiService.GetWindow<EndTurnWindow>(true);

		this.UnreadyIcon.TintColor = this.GuiEmpire.Color;
		this.ReadyIcon.TintColor = this.GuiEmpire.Color;

		// Refresh, called at the end of Bind, sets this again and also turns it off for the local
		// player's own slot.
		this.SlotButton.Enable = !this.Player.Empire.IsControlledByAI;

		InGameChatWindow window = Gui.GuiService.GetWindow(typeof(InGameChatWindow), true) as InGameChatWindow;
		if (window != null)
		{
			this.chatPanel = window.InGameChatPanel;
		}

		this.Refresh();
	}

	public void Unbind()
	{
		this.endTurnWindow = null;
		this.GuiEmpire = null;
		this.Player = null;
	}

	public void Refresh()
	{			
		// Updates Player.State in place, and every check below reads the state it leaves.
		PlayerHelper.ComputePlayerState(this.Player, endTurnWindow.AreAIsReady);

		// Icons
		this.ReadyIcon.Visible = this.Player.State == PlayerState.Ready || this.Player.State == PlayerState.ReadyButInEncounter;
		this.UnreadyIcon.Visible = !this.ReadyIcon.Visible;

		// Tooltip
		if (this.Player.State == PlayerState.PlayingButInEncounter || this.Player.State == PlayerState.ReadyButInEncounter)
		{
			this.Tooltip.Content = this.GuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, true, true) + " - " + Gui.Localize("%PlayerSyncInEncounterTitle");
		}
		else
		{
			// The state name is spliced into the localization key, so each PlayerState value shown
			// here needs a matching "%PlayerSync<State>Title" entry.
			this.Tooltip.Content = this.GuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, true, true) + " - " + Gui.Localize("%PlayerSync" + this.Player.State + "Title");
		}
		if (!this.Player.Empire.IsControlledByAI && (this.Player.Empire != Gui.PlayerEmpire))
		{
			this.SlotButton.Enable = true;
			this.Tooltip.Content += "\n" + Gui.Localize("%PlayerWhisperTooltip");
		}
		else
		{
			this.SlotButton.Enable = false;
		}
	}

	public void OnSlotCb()
	{
		// The chat panel is looked up only in Bind, so if no chat window existed then, a click
		// does nothing.
		if (this.chatPanel != null)
		{
			this.chatPanel.SetFocus();
			this.chatPanel.ChatTextField.ReplaceInputText("/w " + this.Player.LocalizedName + " ");
		}
	}
}
