/*
 * Shows one card per senator of the bound Senate, sorted by support, and pads the list with empty
 * cards up to MaxSenatorSlots. Load fetches the senate screen and builds a comparer over
 * supportByPolitics, the dictionary that Refresh refills, so each sort reads fresh support values.
 * Bind has to come before the panel is shown, because Refresh reads Senate.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using System.Collections.Generic;

/// <summary>
/// Represents a panel widget that displays the senators and their support.
/// </summary>
public class SenatorsPanel : GuiPanel
{
    /// <summary>
    /// The minimum card count: with 1 senator, two null entries are appended to give 3 cards, and
    /// with 3 or more senators nothing is appended.
    /// </summary>
    public const int MaxSenatorSlots = 3;

    public Transform SenatorCardPrefab;
    public AgeTransform SenatorCardsTable;
    public AgeTransform HighlightContainer;

    SenateScreen senateScreen;
    IComparer<GuiPolitics> politicsComparer;
    List<GuiPolitics> guiPolitics = new List<GuiPolitics>();
    /// <summary>
    /// Shared with politicsComparer, so it must be filled before guiPolitics is sorted.
    /// </summary>
    Dictionary<GuiPolitics, float> supportByPolitics = new Dictionary<GuiPolitics, float>();

    #region Property

    private Senate Senate { get; set; }
    #endregion

    #region Method

#region GuiPanel
    public override void Load()
    {
        base.Load();
        this.senateScreen = Gui.GuiService.GetWindow<SenateScreen>(true);
        this.politicsComparer = new SenateScreen.PoliticsSupportComparer(supportByPolitics);
    }

    public override void Unload()
    {
        this.politicsComparer = null;
        this.senateScreen = null;
        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.RefreshNow();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Every card, hidden ones included, is unbound before the list is rebuilt.
        foreach (var senatorCard in this.SenatorCardsTable.GetChildren<SenatorCard>(true))
        {
            senatorCard.Unbind();
        }

        this.guiPolitics.Clear();
        this.supportByPolitics.Clear();
        for (int i = 0; i < this.Senate.Senators.Count; ++i)
        {
            var guiPoliticsSenator = Gui.GuiWrapperProviderService.GetGuiPolitics(this.Senate.Senators[i].Politics.Name);
            this.guiPolitics.Add(guiPoliticsSenator);
            this.supportByPolitics.Add(guiPoliticsSenator, this.Senate.Senators[i].GetPropertyValue(SimulationProperties.Senator.Support));
        }

        // Sorting before padding keeps the null entries at the end and away from the comparer.
        this.guiPolitics.Sort(this.politicsComparer);

        for (int i = this.Senate.Senators.Count; i < MaxSenatorSlots; ++i)
        {
            this.guiPolitics.Add(null);
        }

        this.SenatorCardsTable.ReserveChildren(this.guiPolitics.Count, this.SenatorCardPrefab, "SenatorCard");
        this.SenatorCardsTable.RefreshChildrenIList(this.guiPolitics, this.BindPoliticsCard);
    }

    private void BindPoliticsCard(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
    {
        // Cards at an index at or above the senate's slot count get true as their second Bind
        // argument, e.g. with 2 seats and 3 cards, only index 2 does.
        int maxNumberOfSeats = (int)this.Senate.GetPropertyValue(SimulationProperties.Senate.NumberOfSenatorSlots);
        var item = tableItem.GetComponent<SenatorCard>();

        if (item != null)
        {
            item.Bind(guiPolitics, index >= maxNumberOfSeats, this.gameObject);
            item.Refresh();
        }
    }

    #endregion

    private void OnMouseEnter(SenatorCard senatorCard)
    {
        // Forwards the hover to the senate screen by politics name.
        this.senateScreen.HighlightPolitics(senatorCard.GuiPolitics.Name);
    }

    private void OnMouseLeave(SenatorCard senatorCard)
    {
        this.senateScreen.UnhighlightPolitics();
    }

    private void OnTestRebellionCb(GameObject obj = null)
    {
        // Rebellion is triggered only while the GUI is in god mode.
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.Senate.TriggerRebellion();
        }
    }

    public void Bind(Senate senate)
    {
        // Existing cards are unbound before the new senate is stored.
        this.Unbind();

        this.Senate = senate;
    }

    /// <summary>
    /// Unbinds this instance.
    /// </summary>
    public void Unbind()
    {
        foreach (var item in this.SenatorCardsTable.GetChildren<SenatorCard>(true))
        {
            item.Unbind();
        }

        this.Senate = null;
    }

    public void HighlightPolitics(string politicsName = null)
    {
        // Simulates a hover enter on cards whose politics name matches and a hover leave on the
        // others; padding cards without politics are skipped.
        foreach (var senatorCard in this.SenatorCardsTable.GetChildren<SenatorCard>(true))
        {
            if (senatorCard.GuiPolitics != null)
            {
                if (senatorCard.GuiPolitics.Name == politicsName)
                {
                    senatorCard.HoverArea.MouseEnter(AgeManager.Instance.Cursor);
                }
                else
                {
                    senatorCard.HoverArea.MouseLeave(AgeManager.Instance.Cursor);
                }
            }
        }
    }
    #endregion
}
