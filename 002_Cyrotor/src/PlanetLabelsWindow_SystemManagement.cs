/*
 * Adds a star-system management screen to the planet-label base window, with population drag and
 * drop and a construction panel shared by all labels. StartDrag collects the labels that can take
 * population and the spaceport panel if it is shown, then opens the drag window with this class as
 * the client. ApplyDrop turns the drop into transfer orders for the player controller. The build,
 * anomaly and terraform buttons open, close or switch the single ConstructiblePanel above the
 * clicked label's bottom group. Exploring a curiosity queues an expedition order; with Alt held, a
 * ticket callback then moves that construction to the front of the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game.Orders;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Input = Cyrotor.Unity.Input.Input;

public class PlanetLabelsWindow_SystemManagement : PlanetLabelsWindow, IDragDropClient
{

  public static bool IgnoreRefreshVisibility = false;

  public PlanetConstructiblePanel ConstructiblePanel;
  /// <summary>
  /// Made visible while a drag is in progress and hidden again when the drag is cancelled.
  /// </summary>
  public AgeTransform MouseCatchingBackground;

  /// <summary>
  /// Cached in Load; StartDrag takes PopulationDraggedItem from it.
  /// </summary>
  private DragDropWindow dragDropWindow;

  void IDragDropClient.ApplyDrop(IDragDropTarget dragDropTarget)
  {
    if (dragDropTarget == null)
    {
      return;
    }
    
    PlayerController playerController = Gui.GetActivePlayerController();

    // The type of the target decides which order is sent: a label gets a planet-to-planet
    // transfer, and the spaceport panel gets spaceport transfers.
    PlanetLabel_SystemManagement planetSystemManagementLabel = dragDropTarget as PlanetLabel_SystemManagement;
    if (planetSystemManagementLabel != null)
    {
      // The source owner is cast directly, so a drag from an owner that is not a ColonizedPlanet
      // fails here instead of yielding null.
      Order order = new OrderTransferPopulationFromPlanetToPlanet(playerController.Empire.Index, ((ColonizedPlanet)PopulationEnumerator.DragInfo.SourcePopulationOwner).GUID, planetSystemManagementLabel.ColonizedPlanet.GUID, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, PopulationEnumerator.DragInfo.Quantity, PopulationEnumerator.DragInfo.ReplacedPopulationAffinity);
      playerController.PostOrder(order);
      Gui.PlaySound(3995056779u);
      return;
    }
    SpaceportSidePanel spaceportSidePanel = dragDropTarget as SpaceportSidePanel;
    if (spaceportSidePanel != null)
    {
      ColonizedPlanet colonizedPlanet = PopulationEnumerator.DragInfo.SourcePopulationOwner as ColonizedPlanet;
      Gui.AssertNotNull(colonizedPlanet);

      // With no replaced affinity, only the dragged population is sent to the spaceport.
      if (StaticString.IsNullOrEmpty(PopulationEnumerator.DragInfo.ReplacedPopulationAffinity))
      {
          OrderTransferSpaceportPopulation spaceport = new OrderTransferSpaceportPopulation(playerController.Empire.Index, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, PopulationEnumerator.DragInfo.Quantity, colonizedPlanet.GUID);
          playerController.PostOrder(spaceport);
      }
      else
      {
        // When a population is being replaced, the order for the replaced affinity, with quantity
        // -1, is posted before the order for the dragged population.
        OrderTransferSpaceportPopulation transferReplacedOrder = new OrderTransferSpaceportPopulation(playerController.Empire.Index, PopulationEnumerator.DragInfo.ReplacedPopulationAffinity, -1, colonizedPlanet.GUID);
        playerController.PostOrder(transferReplacedOrder);

        OrderTransferSpaceportPopulation transferDraggedOrder = new OrderTransferSpaceportPopulation(playerController.Empire.Index, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, PopulationEnumerator.DragInfo.Quantity, colonizedPlanet.GUID);
        playerController.PostOrder(transferDraggedOrder);
      }
      Gui.PlaySound(3995056779u);
    }
  }

  void IDragDropClient.OnDragDropCancelled()
  {
    this.MouseCatchingBackground.Visible = false;
    this.Dirty = true;
  }

  public bool HasPopulationHovered()
  {
    // Searches every PlanetLabel_SystemManagement child of the container, including pooled ones,
    // not only the active list; the Shown check on the focused enumerator filters these.
    IEnumerable<PlanetLabel_SystemManagement> planetLabelSystemManagements = this.PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true);
    foreach (PlanetLabel_SystemManagement planetLabelSystemManagement in planetLabelSystemManagements)
    {
      if (planetLabelSystemManagement.PlanetPopulationEnumeratorFocused.Shown && planetLabelSystemManagement.PlanetPopulationEnumeratorFocused.HasPopulationHovered)
      {
        return true;
      }
    }
    return false;
  }

  public IEnumerable<IDragDropTarget> GetPopulationDragDropTargets()
  {
    int i = 0;
    // Runs lazily, so labels are checked when the sequence is enumerated, not when it is
    // requested.
    while (i < this.planetLabels.Count)
    {
      PlanetLabel_SystemManagement planetLabelSystemManagement = this.planetLabels[i] as PlanetLabel_SystemManagement;
      // A label is a target only if it is shown and its focused population enumerator accepts a
      // drop.
      if (planetLabelSystemManagement != null && planetLabelSystemManagement.Shown && planetLabelSystemManagement.PlanetPopulationEnumeratorFocused.CanAcceptPopulationDrop())
      {
        yield return planetLabelSystemManagement;
      }
      i++;
    }
    yield break;
  }

  protected override IEnumerator Load()
  {
    yield return base.Load();
    this.dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
    // Buttons on the shared panel report to this window through Client.
    this.ConstructiblePanel.Client = base.gameObject;
  }

  protected override void Unload()
  {
    this.ConstructiblePanel.Client = null;
    this.dragDropWindow = null;
    base.Unload();
  }

  protected override void BindPlanetLabel(PlanetLabel planetLabel, Planet planet)
  {
    base.BindPlanetLabel(planetLabel, planet);
    PlanetLabel_SystemManagement planetLabelSystemManagement = planetLabel as PlanetLabel_SystemManagement;
    // The cast result is used without a null check, so every bound label must be a
    // PlanetLabel_SystemManagement.
    planetLabelSystemManagement.ConstructiblePanel = this.ConstructiblePanel;
  }

  protected override void UnbindPlanetLabel(PlanetLabel planetLabel)
  {
    PlanetLabel_SystemManagement planetLabelSystemManagement = planetLabel as PlanetLabel_SystemManagement;
    // Clears the panel reference first, which reverses the order used in BindPlanetLabel.
    planetLabelSystemManagement.ConstructiblePanel = null;
    base.UnbindPlanetLabel(planetLabel);
  }

  protected override void OnBeginShow(bool instant)
  {
    base.OnBeginShow(instant);
    // No drag is in progress at show time, so the catcher background and the panel start hidden.
    this.MouseCatchingBackground.Visible = false;
    this.HideConstructiblePanel(true);
  }

  protected override void OnEndHide()
  {
    this.HideConstructiblePanel(true);
    base.OnEndHide();
  }

  protected override void OnPlayerEmpireChanged(Empire empire)
  {
    base.OnPlayerEmpireChanged(empire);
    this.HideConstructiblePanel(false);
  }

  protected override void SpecificUpdate()
  {
    base.SpecificUpdate();

    for (int i = 0; i < this.planetLabels.Count; ++i)
    {
      var planetLabelSystemManagement = this.planetLabels[i] as PlanetLabel_SystemManagement;
      if (planetLabelSystemManagement != null && planetLabelSystemManagement.Shown)
      {
        // The base class has already placed every label this frame before hover is updated.
        planetLabelSystemManagement.UpdateHover();
      }
    }
  }

  private void StartDrag()
  {
    List<IDragDropTarget> dragDropTargets = new List<IDragDropTarget>();
    // The iterator is turned into a list so the spaceport panel can be added to the same set of
    // targets.
    IEnumerator<IDragDropTarget> dragDropTargetEnumerator = this.GetPopulationDragDropTargets().GetEnumerator();
    while (dragDropTargetEnumerator.MoveNext())
    {
      IDragDropTarget dragDropTarget = dragDropTargetEnumerator.Current;
      dragDropTargets.Add(dragDropTarget);
    }

    StarSystemScreen starSystemScreen = Gui.GuiService.GetWindow<StarSystemScreen>(true);
    SpaceportSidePanel spaceportSidePanel = starSystemScreen.GetSpaceportSidePanel();
    if (spaceportSidePanel != null && spaceportSidePanel.Shown)
    {
      dragDropTargets.Add(spaceportSidePanel);
    }

    // The construction panel is closed before the drag begins, and the catcher background is shown
    // until the drop or the cancel.
    this.HideConstructiblePanel(false);
    this.MouseCatchingBackground.Visible = true;
    DragDropWindow openedDragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
    openedDragDropWindow.StartDragDrop(this, this.dragDropWindow.PopulationDraggedItem, dragDropTargets, null, false);
    Gui.PlaySound(1470023274u);
  }

  private void ShowConstructiblePanel(PlanetLabel_SystemManagement planetLabel, PlanetConstructiblePanel.ConstructionMode mode)
  {
    // Any open panel is closed first, so clicking a planet that is not colonized by the player
    // closes the panel and opens nothing.
    if (this.ConstructiblePanel.Visible)
    {
      this.HideConstructiblePanel(true);
    }

    if (planetLabel.ColonizedPlanet == null || planetLabel.ColonizedPlanet.Empire != Gui.PlayerEmpire)
    {
      return;
    }

    // The panel is sized, bound and refreshed before its position is computed from its Height.
    this.ConstructiblePanel.AgeTransform.Width = planetLabel.BottomGroup.Width;
    this.ConstructiblePanel.BindPlanet(planetLabel.Planet, mode);
    this.ConstructiblePanel.RefreshNow();

    Rect rect = planetLabel.BottomGroup.GetGlobalPosition();
    this.ConstructiblePanel.AgeTransform.X = rect.x;
    // Y is the bottom group's global y minus the panel height, e.g. 500 - 120 = 380, so the
    // panel's far edge sits on the group's y.
    this.ConstructiblePanel.AgeTransform.Y = rect.y - ConstructiblePanel.AgeTransform.Height;

    this.ConstructiblePanel.Show();
  }

  private void HideConstructiblePanel(bool instant = false)
  {
    this.ConstructiblePanel.Hide(instant);
  }

  private void OnClickBuildButton(PlanetLabel_SystemManagement planetLabel)
  {
    // Acts as a toggle. The panel closes only when it already shows this planet in Improvements
    // mode. Any other state opens the panel again for this planet; for example, if it showed
    // Anomalies for the same planet, it switches to Improvements.
    if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetLabel.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Improvements)
    {
      this.ConstructiblePanel.Hide();
    }

    else
    {
      this.ShowConstructiblePanel(planetLabel, PlanetConstructiblePanel.ConstructionMode.Improvements);
    }
  }



  private void OnClickColonizeButton(PlanetLabel_SystemManagement planetLabel)
  {
    // Only an acknowledgement animation with the colonization constructible's small texture is
    // played; no order is posted here.
    if (planetLabel.ColonizeButton != null && planetLabel.ColonizationConstructible != null)
    {
      StarSystemScreen starSystemScreen = Gui.GuiService.GetWindow<StarSystemScreen>(true);
      starSystemScreen.AcknowledgeConstruction(planetLabel.ColonizeButton.AgeTransform, Gui.GetTexture(planetLabel.ColonizationConstructible.Name, Gui.ImageSize.Small, null));
    }
  }

  private void OnClickAnomaliesButton(PlanetLabel_SystemManagement planetLabel)
  {
    if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetLabel.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Anomalies)
    {
      this.ConstructiblePanel.Hide();
    }

    else
    {
      this.ShowConstructiblePanel(planetLabel, PlanetConstructiblePanel.ConstructionMode.Anomalies);
    }
  }

  private void OnClickTerraformButton(PlanetLabel_SystemManagement planetLabel)
  {
    if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetLabel.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Terraformation)
    {
      this.ConstructiblePanel.Hide();
    }

    else
    {
      this.ShowConstructiblePanel(planetLabel, PlanetConstructiblePanel.ConstructionMode.Terraformation);
    }
  }

  private void OnExploreCuriosity(PlanetCuriosityItem planetCuriosityItem)
  {
    Curiosity curiosity = planetCuriosityItem.GuiCuriosity.Curiosity;

    var empire = Gui.PlayerEmpire;

    var repo = Services.GetService<IColonizedStarSystemRepositoryService>();
    Gui.AssertNotNull(repo);
    // Looks up the player's colonized system at the focused node; without one, an error is logged
    // and no order is sent.
    ColonizedStarSystem colonizedStarSystem = repo.GetValue(Gui.PlayerEmpire, this.StarSystemNode.NodePosition);
    if (colonizedStarSystem == null)
    {
      Gui.LogError("The empire has no ColonizedStarSystem on the planet's node.");
      return;
    }

    // Uses the best expedition definition whose prerequisites the player empire meets; if there is
    // none, the error is logged and the method stops.
    PlanetCuriosityExpeditionDefinition definition = curiosity.GetBestPlanetCuriosityExpeditionDefinition(empire);
    if (definition == null)
    {
      Gui.LogError("There is no PlanetCuriosityExpeditionDefinition that meets the prerequisites for {0}", new object[] { empire });
      return;
    }

    PlayerController playerController = Gui.GetActivePlayerController();
    Order order = new OrderQueuePlanetCuriosityExpedition(empire.Index, colonizedStarSystem, curiosity, definition);
    // With Alt held, the order is posted with a ticket callback so it can be moved to the head of
    // the queue once it is processed.
    if (Input.IsAltKeyDown())
    {
      Ticket ticket;
      playerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnHeadConstructionQueued));
    }
    else
    {
      playerController.PostOrder(order);
    }

    StarSystemScreen starSystemScreen = Gui.GuiService.GetWindow<StarSystemScreen>(true);
    // The acknowledgement plays for both posting paths, before the ticket result is known.
    starSystemScreen.AcknowledgeConstruction(planetCuriosityItem.AgeTransform, Gui.GetTexture(definition.Name, Gui.ImageSize.Small, null));
  }

  private void OnHeadConstructionQueued(object sender, TicketRaisedEventArgs args)
  {
    // Orders that were not processed are left where they are.
    if (args.Result != PostOrderResponse.Processed)
    {
      return;
    }

    PlayerController playerController = Gui.GetActivePlayerController();
    var repo = Services.GetService<IColonizedStarSystemRepositoryService>();
    Gui.AssertNotNull(repo);
    ColonizedStarSystem colonizedStarSystem = repo.GetValue(Gui.PlayerEmpire, this.StarSystemNode.NodePosition);
    OrderQueuePlanetCuriosityExpedition orderconstructiblepanelqueueplanetcuriosity = args.Order as OrderQueuePlanetCuriosityExpedition;
    // Moves the construction created by the queued order to position 0 in the colonized system's
    // queue.
    OrderMoveConstruction order = new OrderMoveConstruction(playerController.Empire.Index, colonizedStarSystem.GUID, orderconstructiblepanelqueueplanetcuriosity.ConstructionGameEntityGUID, 0);
    playerController.PostOrder(order);
  }

  private void OnCloseConstructiblePanel()
  {
    this.HideConstructiblePanel(false);
  }

  /// <summary>
  /// Clicking the background closes the panel, animated since no instant flag is passed.
  /// </summary>
  private void OnBackgroundClickedCb(GameObject obj = null)
  {
    this.ConstructiblePanel.Hide();
  }

  private void OnApplyHighDefinition(float scale)
  {
    // Every label is rebound from the node's Planets list, reusing pooled labels where possible.
    this.HideAllLabels(true);

    if (this.StarSystemNode != null)
    {
      for (int i = 0; i < this.StarSystemNode.Planets.Count; ++i)
      {
        this.ShowLabel(this.StarSystemNode.Planets[i]);
      }
    }
  }
}
