/*
 * Shows one card per planet of a bound colonized star system and rebuilds the cards whenever that
 * system raises Refreshed. It also runs population drag-and-drop across those cards. Bind wraps
 * each planet in a GuiPlanet and marks the panel dirty. Refresh then reuses or instantiates card
 * children and binds each one through BindPlanetCard, which also fills planetCards for the drag
 * code. Drag state lives in PopulationEnumerator.DragInfo: StartDrag shows a frame and starts
 * UpdateDrag, which on mouse release posts a planet-to-planet order or a spaceport transfer order
 * before CancelDrag resets every drag field.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class StarSystemPlanetCardsPanel : GuiPanel
{
	/// <summary>
	/// Copied onto each card in BindPlanetCard, so a change shows only after the next Refresh.
	/// </summary>
	public PlanetCard.DisplayMode Mode { get; set; }


	private ColonizedStarSystem privateColonizedStarSystem;
	public ColonizedStarSystem PlayerColonizedStarSystem
	{
		get
		{
			return privateColonizedStarSystem;
		}
		// Moves the Refreshed subscription from the old system to the new one, so only the bound
		// system dirties the panel; assigning null just unsubscribes.
		private set
		{
			if (privateColonizedStarSystem != null)
			{
				privateColonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
			}
			privateColonizedStarSystem = value;
			if (privateColonizedStarSystem != null)
			{
				privateColonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
			}
		}
	}

	/// <summary>
	/// The constructible panel is loaded with this panel and gets this gameObject as client; Unload
	/// undoes this in reverse order.
	/// </summary>
	public override void Load()
	{
		base.Load();
		this.ConstructiblePanel.Load();
		this.ConstructiblePanel.Client = base.gameObject;
	}

	public override void Unload()
	{
		this.ConstructiblePanel.Client = null;
		this.ConstructiblePanel.Unload();
		base.Unload();
	}

	/// <summary>
	/// A null system or one without an Empire hides the panel and leaves guiPlanets empty after the
	/// previous unbind.
	/// </summary>
	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		if (this.PlayerColonizedStarSystem != null)
		{
			this.Unbind();
		}
		this.PlayerColonizedStarSystem = colonizedStarSystem;
		if (this.PlayerColonizedStarSystem == null)
		{
			base.Visible = false;
			return;
		}
		if (this.PlayerColonizedStarSystem.Empire == null)
		{
			base.Visible = false;
			return;
		}
		// One GuiPlanet per planet, in node order; setting Dirty defers card building to Refresh.
		for (int i = 0; i < this.PlayerColonizedStarSystem.Node.Planets.Count; i++)
		{
			this.guiPlanets.Add(new GuiPlanet(this.PlayerColonizedStarSystem.Node.Planets[i]));
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Card objects are only unbound, not destroyed, so Refresh can reuse them.
	/// </summary>
	public void Unbind()
	{
		foreach (PlanetCard planetCard in this.PlanetCardsTable.GetChildren<PlanetCard>(true))
		{
			planetCard.Unbind();
		}
		this.guiPlanets.Clear();
		this.PlayerColonizedStarSystem = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.CancelDrag();
		this.ConstructiblePanel.Hide(true);
	}

	protected override void OnEndHide()
	{
		this.HideConstructiblePanel(true);
		this.CancelDrag();
		base.OnEndHide();
	}

	/// <summary>
	/// Unbinds every card and clears planetCards, so BindPlanetCard refills it with only the cards
	/// bound in this pass.
	/// </summary>
	protected override void Refresh()
	{
		foreach (PlanetCard planetCard in this.PlanetCardsTable.GetChildren<PlanetCard>(true))
		{
			planetCard.Unbind();
		}
		this.planetCards.Clear();
		if (this.PlanetCardsTable.Children != null)
		{
			// Only missing children are created: with 3 children and 5 planets, PlanetCard003 and
			// PlanetCard004 are added. Surplus children stay in the table.
			int count = this.PlanetCardsTable.Children.Count;
			for (int i = count; i < this.guiPlanets.Count; i++)
			{
				AgeTransform ageTransform = this.PlanetCardsTable.InstantiateChild(this.PlanetCardPrefab, "PlanetCard" + i.ToString("D3"));
				ageTransform.GetComponent<PlanetCard>().Load();
			}
		}
		// BindPlanetCard is the per-item callback; arranging and centring follow so the layout
		// matches the new card set.
		this.PlanetCardsTable.RefreshChildrenIList(this.guiPlanets, new AgeTransform.RefreshTableItem<GuiPlanet>(this.BindPlanetCard));
		this.PlanetCardsTable.ArrangeChildren(false);
		this.PlanetCardsTable.CenterOnParentHorizontally();
	}

	/// <summary>
	/// Hover is updated only for visible cards, so hidden surplus cards are skipped.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		for (int i = 0; i < this.PlanetCardsTable.Children.Count; i++)
		{
			PlanetCard component = this.PlanetCardsTable.Children[i].GetComponent<PlanetCard>();
			if (component != null && component.AgeTransform.Visible)
			{
				component.UpdateHover();
			}
		}
	}

	/// <summary>
	/// Refresh is called right after Bind so the card shows the current planet data in this panel's
	/// Mode.
	/// </summary>
	private void BindPlanetCard(AgeTransform tableItem, GuiPlanet guiPlanet, int index)
	{
		PlanetCard component = tableItem.GetComponent<PlanetCard>();
		if (component != null)
		{
			this.planetCards.Add(component);
			component.Mode = this.Mode;
			component.Bind(guiPlanet, this.PlayerColonizedStarSystem, base.gameObject);
			component.Refresh();
		}
	}

	/// <summary>
	/// Expects DragInfo to be filled already; a Quantity of 3 shows "x 3". The cursor key added
	/// here is removed by CancelDrag only while DragInProgress is true.
	/// </summary>
	private void StartDrag()
	{
		PopulationEnumerator.DragInfo.DragInProgress = true;
		this.PopulationDragFrame.AffinitySymbol.Image = Gui.GetTexture(PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, Gui.ImageSize.Small, null);
		this.PopulationDragFrame.QuantityField.Text = string.Format("x {0}", PopulationEnumerator.DragInfo.Quantity.ToString());
		this.PopulationDragFrame.AgeTransform.Visible = true;
		for (int i = 0; i < this.planetCards.Count; i++)
		{
			this.planetCards[i].OnDragStarted();
		}
		Gui.AddMouseCursorKey("DragDrop");
		base.StartCoroutine(this.UpdateDrag());
	}

	/// <summary>
	/// Runs once per frame until DragInProgress is cleared; the frame is centred horizontally on
	/// the cursor with its bottom at the cursor.
	/// </summary>
	private IEnumerator UpdateDrag()
	{
		while (PopulationEnumerator.DragInfo.DragInProgress)
		{
			this.PopulationDragFrame.AgeTransform.X = AgeManager.Instance.Cursor.x - this.PopulationDragFrame.AgeTransform.Width * 0.5f;
			this.PopulationDragFrame.AgeTransform.Bottom = AgeManager.Instance.Cursor.y;
			// On left-button release, a drop on a planet card is tried first, then, independently,
			// a drop on a system population cell under the active control.
			if (Input.GetMouseButtonUp(0))
			{
				PlanetCard destinationPlanetCard = this.GetDestinationPlanetCard();
				if (destinationPlanetCard != null)
				{
					Gui.PlaySound(4265971797u);
					this.TransferDraggedPopulationToPlanet(destinationPlanetCard.Planet.ColonizedPlanet);
				}
				AgeControl activeControl = AgeManager.Instance.ActiveControl;
				if (activeControl != null)
				{
					GuiTableCellSystemPopulation componentInParent = activeControl.GetComponentInParent<GuiTableCellSystemPopulation>();
					if (componentInParent != null && componentInParent.GuiColonizedStarSystem != null)
					{
						ColonizedPlanet colonizedPlanet = PopulationEnumerator.DragInfo.SourcePopulationOwner as ColonizedPlanet;
						// The spaceport path needs a planet source in a different system and a
						// target system in Colony state.
						if (colonizedPlanet != null && colonizedPlanet.ColonizedStarSystem != null && colonizedPlanet.ColonizedStarSystem.GUID != componentInParent.GuiColonizedStarSystem.GUID && componentInParent.GuiColonizedStarSystem.ColonizedStarSystem.State == StarSystemState.Colony)
						{
							Spaceport spaceport = colonizedPlanet.ColonizedStarSystem.Spaceport;
							if (spaceport != null && spaceport.IsAvailable())
							{
								// The destination is set before CanCreateAutomatedShip, so it
								// changes even when no ship can be created; the out reason is
								// discarded.
								spaceport.SetDestination(componentInParent.GuiColonizedStarSystem.ColonizedStarSystem);
								StaticString x;
								if (spaceport.CanCreateAutomatedShip(out x))
								{
									PlayerController activePlayerController = Gui.GetActivePlayerController();
									OrderTransferSpaceportPopulation order = new OrderTransferSpaceportPopulation(activePlayerController.Empire.Index, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, PopulationEnumerator.DragInfo.Quantity, colonizedPlanet.GUID);
									activePlayerController.PostOrder(order);
									Gui.PlaySound(3995056779u);
								}
							}
						}
					}
				}
				// Clearing DragInProgress here ends the loop after this frame.
				this.CancelDrag();
			}
			yield return null;
		}
	}

	/// <summary>
	/// Resets every DragInfo field even when no drag is active, which lets show and hide call it
	/// unconditionally. Cards are notified only while the panel is shown.
	/// </summary>
	private void CancelDrag()
	{
		if (PopulationEnumerator.DragInfo.DragInProgress)
		{
			Gui.RemoveMouseCursorKey("DragDrop");
		}
		PopulationEnumerator.DragInfo.DragInProgress = false;
		PopulationEnumerator.DragInfo.SourcePopulationOwner = null;
		PopulationEnumerator.DragInfo.GuiPopulation = null;
		PopulationEnumerator.DragInfo.Quantity = 0;
		PopulationEnumerator.DragInfo.TransitingPopulation = null;
		PopulationEnumerator.DragInfo.ReplacedPopulationAffinity = StaticString.Empty;
		this.PopulationDragFrame.AgeTransform.Visible = false;
		if (base.Shown)
		{
			for (int i = 0; i < this.planetCards.Count; i++)
			{
				this.planetCards[i].OnDragCancelled();
			}
		}
	}

	/// <summary>
	/// Returns the first card, in planetCards order, whose global rectangle contains the cursor and
	/// whose enumerator accepts the drop; null if none does.
	/// </summary>
	private PlanetCard GetDestinationPlanetCard()
	{
		for (int i = 0; i < this.planetCards.Count; i++)
		{
			if (this.planetCards[i].AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor) && this.planetCards[i].PlanetCardPopulationEnumerator.CanAcceptPopulationDrop())
			{
				return this.planetCards[i];
			}
		}
		return null;
	}

	/// <summary>
	/// An invalid destination GUID posts nothing. A source that is not a ColonizedPlanet logs an
	/// error and posts nothing.
	/// </summary>
	private void TransferDraggedPopulationToPlanet(ColonizedPlanet colonizedPlanet)
	{
		if (colonizedPlanet.GUID.IsValid)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			ColonizedPlanet sourcePlanet = PopulationEnumerator.DragInfo.SourcePopulationOwner as ColonizedPlanet;
			if (sourcePlanet == null)
			{
				Gui.LogError("Trying to drop population from a source that is not a ColonizedPlanet.");
				return;
			}
			Order order = new OrderTransferPopulationFromPlanetToPlanet(activePlayerController.Empire.Index, sourcePlanet.GUID, colonizedPlanet.GUID, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, PopulationEnumerator.DragInfo.Quantity, PopulationEnumerator.DragInfo.ReplacedPopulationAffinity);
			activePlayerController.PostOrder(order);
		}
	}

	/// <summary>
	/// The current panel is hidden first, so switching cards restarts it. Cards without a colonized
	/// planet owned by the player leave it hidden.
	/// </summary>
	private void ShowConstructiblePanel(PlanetCard planetCard, PlanetConstructiblePanel.ConstructionMode mode)
	{
		if (this.ConstructiblePanel.Visible)
		{
			this.HideConstructiblePanel(true);
		}
		if (planetCard.ColonizedPlanet == null || planetCard.ColonizedPlanet.Empire != Gui.PlayerEmpire)
		{
			return;
		}
		// The width is set before binding and RefreshNow, so the height is computed at card width.
		// Y then places its bottom at the card top: card Y 40, table Y 100, height 120 gives Y 20.
		this.ConstructiblePanel.AgeTransform.Width = planetCard.AgeTransform.Width;
		this.ConstructiblePanel.BindPlanet(planetCard.Planet, mode);
		this.ConstructiblePanel.RefreshNow();
		this.ConstructiblePanel.AgeTransform.X = planetCard.AgeTransform.X + this.PlanetCardsTable.X;
		this.ConstructiblePanel.AgeTransform.Y = planetCard.AgeTransform.Y + this.PlanetCardsTable.Y - this.ConstructiblePanel.AgeTransform.Height;
		this.ConstructiblePanel.Show();
	}

	private void HideConstructiblePanel(bool instant = false)
	{
		this.ConstructiblePanel.Hide(instant);
	}

	/// <summary>
	/// A second click for the same planet in the same mode toggles the panel off; otherwise it
	/// reopens in Improvements mode.
	/// </summary>
	private void OnClickBuildInfrastructure(PlanetCard planetCard)
	{
		if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetCard.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Improvements)
		{
			this.ConstructiblePanel.Hide(false);
			return;
		}
		this.ShowConstructiblePanel(planetCard, PlanetConstructiblePanel.ConstructionMode.Improvements);
	}

	/// <summary>
	/// Same toggle rule as OnClickBuildInfrastructure, for Anomalies mode.
	/// </summary>
	private void OnClickReduceAnomaly(PlanetCard planetCard)
	{
		if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetCard.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Anomalies)
		{
			this.ConstructiblePanel.Hide(false);
			return;
		}
		this.ShowConstructiblePanel(planetCard, PlanetConstructiblePanel.ConstructionMode.Anomalies);
	}

	/// <summary>
	/// Same toggle rule, for Terraformation mode.
	/// </summary>
	private void OnClickTerraform(PlanetCard planetCard)
	{
		if (this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == planetCard.Planet && this.ConstructiblePanel.Mode == PlanetConstructiblePanel.ConstructionMode.Terraformation)
		{
			this.ConstructiblePanel.Hide(false);
			return;
		}
		this.ShowConstructiblePanel(planetCard, PlanetConstructiblePanel.ConstructionMode.Terraformation);
	}

	private void OnCloseConstructiblePanel()
	{
		this.HideConstructiblePanel(false);
	}

	public Transform PlanetCardPrefab;

	public AgeTransform PlanetCardsTable;

	public PopulationDraggedItem PopulationDragFrame;

	public PlanetConstructiblePanel ConstructiblePanel;

	/// <summary>
	/// Holds only the cards bound in the last Refresh; drag start, cancel and drop targeting
	/// iterate it.
	/// </summary>
	private List<PlanetCard> planetCards = new List<PlanetCard>();

	/// <summary>
	/// One entry per planet of the bound system; emptied by Unbind.
	/// </summary>
	private List<GuiPlanet> guiPlanets = new List<GuiPlanet>();

	/// <summary>
	/// Defers the rebuild to the next Refresh instead of rebuilding inside the event.
	/// </summary>
	private void ColonizedStarSystem_Refreshed(object sender)
	{
		this.Dirty = true;
	}
}
