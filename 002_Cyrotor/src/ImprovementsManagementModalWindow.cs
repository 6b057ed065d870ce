/*
 * Shows the improvements of one colonized star system in a table, lets the player tick some of
 * them and, after a confirmation box, posts an order to scrap the ticked ones. ColonizedStarSystem
 * must be set before each show. OnBeginShow builds the filtered list and subscribes to the
 * system's two improvement collection events, and OnEndHide removes those subscriptions and resets
 * the property. Collection changes rebuild the filtered list and set Dirty. Each Refresh first
 * drops selections that fell out of that list, then redraws the rows, the hero panel and the scrap
 * button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Event;
public class ImprovementsManagementModalWindow : GuiModalWindow
{
  public ImprovementsManagementModalWindow() {

  }

  public ColonizedStarSystem ColonizedStarSystem { get; set; }

  protected override IEnumerator Load()
  {
    yield return base.Load();
    // The selection list exists only between Load and Unload, so the show, refresh and toggle
    // paths must run within that span.
    this.selectedImprovements = new List<Improvement>();
  }

  protected override void Unload()
  {
    this.selectedImprovements = null;
    base.Unload();
  }

  protected override void OnBeginShow(bool instant)
  {
    base.OnBeginShow(instant);
    // Everything below reads this property, and OnEndHide resets it to null, so the caller has to
    // assign it again before every show.
    Gui.AssertNotNull((object) this.ColonizedStarSystem);
    this.RebuildListOfFilteredImprovements();
    // Clearing after the rebuild means each opening starts with no ticked rows, even if the window
    // was hidden with some selected.
    this.selectedImprovements.Clear();
    this.ColonizedStarSystem.StarSystemImprovementCollectionChange += new CollectionChangeEventHandler(this.ColonizedStarSystem_StarSystemImprovementCollectionChange);
    this.ColonizedStarSystem.RecipeImprovementCollectionChange += new CollectionChangeEventHandler(this.ColonizedStarSystem_RecipeImprovementCollectionChange);
    this.RefreshNow();
  }

  protected override void OnEndHide()
  {
    foreach (ImprovementItem componentsInChild in this.ImprovementsTable.GetChildren<ImprovementItem>(true))
      componentsInChild.Unbind();
    this.filteredImprovements.Clear();
    // Removing a newly created delegate works because delegates compare equal by target and
    // method. Without these removals a hidden window would keep rebuilding on every collection
    // change.
    this.ColonizedStarSystem.StarSystemImprovementCollectionChange -= new CollectionChangeEventHandler(this.ColonizedStarSystem_StarSystemImprovementCollectionChange);
    this.ColonizedStarSystem.RecipeImprovementCollectionChange -= new CollectionChangeEventHandler(this.ColonizedStarSystem_RecipeImprovementCollectionChange);
    this.ColonizedStarSystem = null;
    base.OnEndHide();
  }

  protected override void Refresh()
  {
    base.Refresh();
    // Pruning runs before rows are bound, so no toggle shows a selection for an improvement that
    // is no longer listed and the scrap total matches the visible rows.
    this.RefreshSelection();
    this.UpkeepLabel.Text = Gui.Localize("%ImprovementsManagementTotalUpkeepTitle", this.ColonizedStarSystem.LocalizedName, this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemMoneyUpkeep));
    // Enough row instances from the prefab are reserved for the filtered count before
    // RefreshChildrenIList binds each one through RefreshImprovementItem.
    this.ImprovementsTable.ReserveChildren(this.filteredImprovements.Count, this.StarSystemImprovementItemPrefab, "Improvement");
    this.ImprovementsTable.RefreshChildrenIList<Improvement>(this.filteredImprovements, new AgeTransform.RefreshTableItem<Improvement>(this.RefreshImprovementItem));
    this.HeroGroup.Visible = this.ColonizedStarSystem.AssignedHero != null;
    if (this.HeroGroup.Visible)
    {
      GuiHero guiHero = new GuiHero(this.ColonizedStarSystem.AssignedHero);
      this.HeroPortrait.Image = guiHero.GetImage(Gui.ImageSize.Medium);
      this.HeroName.Text = guiHero.Title;
      float upkeep = guiHero.Upkeep;
      // Upkeep below 10 passes 1 to the formatting extension and larger values pass 0; for
      // example, 7.5 takes the first branch and 12 takes the second.
      this.HeroUpkeepLabel.Text = (upkeep < 10.0 ? upkeep.ToString(1, false, false) : upkeep.ToString(0, false, false)) + "[upkeepColored]";
      this.HeroTooltip.Class = guiHero.TooltipClass;
      this.HeroTooltip.Content = (string) guiHero.Name;
      this.HeroTooltip.Target = guiHero;
      this.HeroTooltip.Context = Gui.PlayerEmpire;
    }
    this.RefreshButton();
  }

  private void RefreshImprovementItem(AgeTransform tableItem, Improvement improvement, int index)
  {
    ImprovementItem component = tableItem.GetComponent<ImprovementItem>();
    component.Bind(improvement, this.ColonizedStarSystem, this.gameObject);
    // Toggles are restored from the selection list, so a selection survives table rebuilds as long
    // as its improvement stays in the filtered list.
    component.Toggle.State = this.selectedImprovements.Contains(improvement);
  }

  private void RefreshButton()
  {
    if (this.selectedImprovements.Count == 0)
    {
      this.ScrapButton.Enable = false;
      this.ScrapButtonLabel.Text = "%ImprovementsManagementScrapButtonTitle";
    }
    else
    {
      this.ScrapButton.Enable = true;
      float scrapValue = 0.0f;
      for (int index = 0; index < this.selectedImprovements.Count; ++index)
      {
        // Only destructible StarSystemImprovement entries add to the displayed value. With two
        // destructible ones worth 30 and 45, the label gets 75 followed by the money symbol.
        StarSystemImprovement improvement = this.selectedImprovements[index] as StarSystemImprovement;
        if (improvement != null && improvement.IsDestructible())
          scrapValue += DepartmentOfTheTreasury.GetScrapValue(this.PlayerEmpire, improvement);
      }
      this.ScrapButtonLabel.Text = Gui.Localize("%ImprovementsManagementScrapImprovementsButtonTitle", scrapValue.ToString(0, false, false) + Gui.GetSymbolString(SimulationProperties.StarSystem.NetSystemMoney, true, false));
    }
  }

  private void RefreshSelection()
  {
    // Removals are collected first and applied in a second loop, because removing while indexing
    // forward would skip the entry after each removal.
    List<Improvement> improvementList = new List<Improvement>();
    for (int index = 0; index < this.selectedImprovements.Count; ++index)
    {
      if (!this.filteredImprovements.Contains(this.selectedImprovements[index]))
        improvementList.Add(this.selectedImprovements[index]);
    }
    for (int index = 0; index < improvementList.Count; ++index)
      this.selectedImprovements.Remove(improvementList[index]);
  }

  private void RebuildListOfFilteredImprovements()
  {
    this.filteredImprovements.Clear();
    for (int index = 0; index < this.ColonizedStarSystem.AllImprovements.Count; ++index)
    {
      // Keeps everything that is not a StarSystemImprovement, plus those whose definition is not a
      // population transform definition, so only population transform improvements are left out.
      if (!(this.ColonizedStarSystem.AllImprovements[index] is StarSystemImprovement) || !(((StarSystemImprovement) this.ColonizedStarSystem.AllImprovements[index]).StarSystemImprovementDefinition is StarSystemPopulationTransformImprovementDefinition))
        this.filteredImprovements.Add(this.ColonizedStarSystem.AllImprovements[index]);
    }
  }

  private void OnToggleImprovementCb(GameObject obj)
  {
    ImprovementItem component = obj.GetComponent<ImprovementItem>();
    if (component != null)
    {
      // The Contains checks keep the selection free of duplicates and make repeated callbacks with
      // the same state harmless. Only the button is refreshed, not the table.
      if (component.Toggle.State && !this.selectedImprovements.Contains(component.Improvement))
        this.selectedImprovements.Add(component.Improvement);
      else if (!component.Toggle.State && this.selectedImprovements.Contains(component.Improvement))
        this.selectedImprovements.Remove(component.Improvement);
    }
    this.RefreshButton();
  }

  private void OnScrapCb(GameObject obj = null)
  {
    Gui.GuiService.ShowMessage(Gui.Localize("%ImprovementsManagementConfirmScrapDescription"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnScrapImprovementConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
  }

  private void OnScrapImprovementConfirmation(object sender, MessageBoxResultEventArgs e)
  {
    // Any result other than Ok leaves both the selection and the system unchanged.
    if (e.Result != MessageBoxResult.Ok)
      return;
    // The array carries every selected improvement in selection order, including ones that added
    // nothing to the displayed scrap value.
    GameEntityGUID[] guids = new GameEntityGUID[this.selectedImprovements.Count];
    for (int index = 0; index < this.selectedImprovements.Count; ++index)
      guids[index] = this.selectedImprovements[index].GUID;
    // The order is issued for PlayerEmpire, so that field must be set by the time the player
    // confirms.
    Order order = new OrderScrapStarSystemImprovements(this.PlayerEmpire.Index, this.ColonizedStarSystem.GUID, guids);
    Gui.GetActivePlayerController().PostOrder(order);
  }

  private void OnPlayerEmpireChanged(Empire empire)
  {
    this.PlayerEmpire = empire;
        // A change of player empire closes the window instead of updating it for the new empire.
        Gui.GuiService.HideWindow(this, false);
  }

  private void ColonizedStarSystem_StarSystemImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
  {
    this.RebuildListOfFilteredImprovements();
    // Sets Dirty rather than calling Refresh from inside the event handler.
    this.Dirty = true;
  }

  private void ColonizedStarSystem_RecipeImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
  {
    this.RebuildListOfFilteredImprovements();
    this.Dirty = true;
  }

  public AgePrimitiveLabel UpkeepLabel;

  public AgeTransform ImprovementsTable;

  public Transform StarSystemImprovementItemPrefab;

  public AgeTransform HeroGroup;

  public AgePrimitiveImage HeroPortrait;

  public AgePrimitiveLabel HeroName;

  public AgePrimitiveLabel HeroUpkeepLabel;

  public AgeTooltip HeroTooltip;

  public AgeControlButton ScrapButton;

  public AgePrimitiveLabel ScrapButtonLabel;

  public Empire PlayerEmpire;

  private List<Improvement> selectedImprovements;

  private List<Improvement> filteredImprovements = new List<Improvement>();
}
