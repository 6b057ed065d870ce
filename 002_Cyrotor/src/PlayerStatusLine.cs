/*
 * Shows one player's row in the end-turn status list: faction symbol in empire colour, leader
 * name, score, diplomatic state toward the local player, and sync status. Bind caches the player,
 * its GuiEmpire wrapper and the EndTurnWindow, then refreshes. Refresh reads all three, so it
 * needs Bind first and must not run after Unbind clears them.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

using UnityEngine;

public class PlayerStatusLine : GuiBehaviour
{
    public AgePrimitiveLabel FactionIcon;

    public AgePrimitiveLabel NameLabel;

    public AgePrimitiveLabel ScoreLabel;

    public AgePrimitiveImage DiplomacyIcon;

    public AgePrimitiveLabel StatusLabel;

    private EndTurnWindow endTurnWindow;

    public Player Player { get; private set; }

    public GuiEmpire GuiEmpire { get; private set; }

    public void Bind(Player player)
    {
        this.Player = player;
        this.GuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Player.Empire);
        this.endTurnWindow = Gui.GuiService.GetWindow<EndTurnWindow>(true);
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
        string symbolString = this.GuiEmpire.GetSymbolString(Gui.PlayerEmpire, false);
        if (!string.IsNullOrEmpty(symbolString))
        {
            this.FactionIcon.Text = GuiEmpire.Colorize(this.GuiEmpire.Empire, Gui.GetCenteredSymbolString(symbolString));
        }
        else
        {
            // When the empire has no symbol string, a coloured "?" is shown instead.
            this.FactionIcon.Text = GuiEmpire.Colorize(this.GuiEmpire.Empire, "?");
        }
        this.NameLabel.Text = this.GuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle");
        float score = this.GuiEmpire.GetScore();
        this.ScoreLabel.Text = score.ToString(0, false, false);
        // The diplomacy icon is looked up by the relation state's name. The local player's own row
        // shows no icon.
        if (this.GuiEmpire.Empire != Gui.PlayerEmpire)
        {
            DiplomaticRelation diplomaticRelation = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(this.GuiEmpire.Empire);
            this.DiplomacyIcon.Image = Gui.GetTexture(diplomaticRelation.State.Name, Gui.ImageSize.Small, null);
        }
        else
        {
            this.DiplomacyIcon.Image = null;
        }
        // Recomputes the player's state, using whether the AIs are ready per the end-turn window,
        // before Player.State is read below.
        PlayerHelper.ComputePlayerState(this.Player, this.endTurnWindow.AreAIsReady);
        // Both in-encounter states share one label.
        if (this.Player.State == PlayerState.PlayingButInEncounter || this.Player.State == PlayerState.ReadyButInEncounter)
        {
            this.StatusLabel.Text = "%PlayerSyncInEncounterTitle";
            return;
        }
        // Every other state maps to a key from its name: a state named X gives
        // "%PlayerSyncXTitle".
        this.StatusLabel.Text = "%PlayerSync" + this.Player.State.ToString() + "Title";
    }
}
