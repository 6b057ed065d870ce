/*
 * Lists stored end-of-game summaries in a table that is bound on Load to the "EndGameSummaryTable"
 * element and first sorted by "Date", with a toggle that hides modded games. The toggle's state is
 * kept in the application registry, so it lasts beyond the window. OnBeginShow seeds it with true
 * when it is absent, and Refresh reads it to filter the summaries. Show and hide stages are
 * forwarded to the table, while filter changes and toggle clicks set Dirty so the list is rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class JournalModalWindow : GuiModalWindow
{
  public JournalModalWindow()
    : base()
  {
  }

  public override bool HandleInput(StaticString inputAction)
  {
    // Right click and exit both leave the journal for the main menu, and returning true marks the
    // input as handled; any other action returns false.
    if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
    {
            Gui.GuiService.HideWindow(this, false);
            Gui.GuiService.ShowWindow<MainMenuScreen>(false);
      return true;
    }
    return false;
  }

  protected override IEnumerator Load()
  {
    yield return base.Load();
    this.tableGuiElement = Gui.GetGuiElement((StaticString) "EndGameSummaryTable") as TableGuiElement;
    // Load stops here if the named element is missing or is not a TableGuiElement.
    Gui.AssertNotNull((object) this.tableGuiElement);
    this.EndGameSummaryGuiTable.Bind(this.gameObject, this.tableGuiElement, true, true, false, false);
    this.EndGameSummaryGuiTable.SetFirstSort("Date");
    this.EndGameSummaryGuiTable.FilterChange += new EventHandler(this.GuiTable_FilterChange);
  }

  protected override void Unload()
  {
    // Unsubscribes and unbinds in the reverse order of Load.
    this.EndGameSummaryGuiTable.FilterChange -= new EventHandler(this.GuiTable_FilterChange);
    this.EndGameSummaryGuiTable.Unbind();
    this.tableGuiElement = null;
    base.Unload();
  }

  protected override void OnBeginShow(bool instant)
  {
    base.OnBeginShow(instant);
    this.EndGameSummaryGuiTable.BeginShow();
    bool showModded;
    // On first use the key is absent, so the default of showing modded games is written back and
    // later reads find it.
    if (!Cyrotor.Unity.Framework.Application.Registry.TryGetValue<bool>(EndlessSpace2Application.Registers.JournalShowModdedGames, out showModded))
    {
      showModded = true;
      Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(EndlessSpace2Application.Registers.JournalShowModdedGames, showModded);
    }
    this.ModToggle.State = showModded;
    this.Dirty = true;
  }

  protected override void OnBeginHide(bool instant)
  {
    base.OnBeginHide(instant);
    this.EndGameSummaryGuiTable.BeginHide();
  }

  protected override void OnEndHide()
  {
    base.OnEndHide();
    this.EndGameSummaryGuiTable.EndHide();
  }

  protected override void Refresh()
  {
    base.Refresh();
    this.endGameSummaryObjectList.Clear();
    foreach (GuiEndGameSummary gameSummary in Gui.GuiWrapperProviderService.GuiEndGameSummaries)
    {
      // The default of true matches the value seeded in OnBeginShow.
      bool showModdedGames = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(EndlessSpace2Application.Registers.JournalShowModdedGames, true);
      if (!showModdedGames && gameSummary.EndGameSummary.IsModded)
        continue;
      this.endGameSummaryObjectList.Add(gameSummary);
    }
    this.EndGameSummaryGuiTable.Refresh(this.endGameSummaryObjectList, null, null);
    // The visible row count chooses between the table and the no-data label, so an empty list, or
    // one fully filtered out, shows the label.
    if (this.EndGameSummaryGuiTable.LinesTable.GetVisibleChildrenCount() > 0)
    {
      this.EndGameSummaryGuiTable.LinesTable.Visible = true;
      this.NoDataAvailableLabel.Visible = false;
    }
    else
    {
      this.EndGameSummaryGuiTable.LinesTable.Visible = false;
      this.NoDataAvailableLabel.Visible = true;
    }
  }

  private void OnToggleShowModdedGamesCb(GameObject obj)
  {
    Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(EndlessSpace2Application.Registers.JournalShowModdedGames, this.ModToggle.State);
    this.Dirty = true;
  }

  private void GuiTable_FilterChange(object sender, EventArgs e)
  {
    // Filter changes while hidden are ignored, because OnBeginShow sets Dirty anyway.
    if (!this.Shown)
      return;
    this.Dirty = true;
  }

  public GuiTable EndGameSummaryGuiTable;

  public AgePrimitiveLabel NoDataAvailableLabel;

  public AgeControlToggle ModToggle;

  private TableGuiElement tableGuiElement;

  private List<object> endGameSummaryObjectList = new List<object>();
}
