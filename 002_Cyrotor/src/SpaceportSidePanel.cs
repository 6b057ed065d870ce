/*
 * Shows a spaceport's population slots and its destination system, and lets the player drag
 * population onto planet labels or pick a new destination. Bind attaches the spaceport and its
 * population enumerator. The spaceport's population and destination events only set Dirty, and
 * Refresh then redraws the destination label, button tooltip and slot tooltips. As a drag-drop
 * target the panel reports hovering from a rectangle captured at drag start. As a client it posts
 * a transfer order on drop. Picking or cancelling in a modal system selector posts a destination
 * order.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Base.Simulation.Game.Orders.GameClient;

public class SpaceportSidePanel : SidePanel, IDragDropTarget, IDragDropClient
{
	/// <summary>
	/// The setter moves both event handlers from the old spaceport to the new one; null only
	/// detaches.
	/// </summary>
	public Spaceport Spaceport
	{
		get
		{
			return this.privateSpaceport;
		}
		set
		{
			if (this.privateSpaceport != null)
			{
				this.privateSpaceport.OnPopulationChanged -= this.Spaceport_OnPopulationChanged;
				this.privateSpaceport.OnDestinationChanged -= this.Spaceport_OnDestinationChanged;
			}
			this.privateSpaceport = value;
			if (this.privateSpaceport != null)
			{
				this.privateSpaceport.OnPopulationChanged += this.Spaceport_OnPopulationChanged;
				this.privateSpaceport.OnDestinationChanged += this.Spaceport_OnDestinationChanged;
			}
		}
	}

	void IDragDropTarget.OnDragDropStarted()
	{
		// The rectangle is captured once per drag, so every hover test during that drag uses the
		// panel's position from when the drag began.
		this.globalPosition = base.AgeTransform.GetGlobalPosition();
	}

	void IDragDropTarget.OnDragDropUpdated(out bool isHovered)
	{
		isHovered = this.globalPosition.Contains(AgeManager.Instance.Cursor);
	}

	void IDragDropTarget.OnDragDropCancelled()
	{
		// A cancelled drag clears the ReplacedPopulationAffinity held in PopulationEnumerator's
		// shared drag info.
		PopulationEnumerator.DragInfo.ReplacedPopulationAffinity = StaticString.Empty;
	}

	void IDragDropClient.ApplyDrop(IDragDropTarget dragDropTarget)
	{
		// A null target posts nothing.
		if (dragDropTarget == null)
		{
			return;
		}
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		PlanetLabel_SystemManagement target = dragDropTarget as PlanetLabel_SystemManagement;
		Gui.AssertNotNull(target);
		// The target is cast to a planet label, and the dragged quantity is sent negated together
		// with the affinity and the label's planet GUID. Example: a drag of 3 posts -3.
		OrderTransferSpaceportPopulation order = new OrderTransferSpaceportPopulation(activePlayerController.Empire.Index, PopulationEnumerator.DragInfo.GuiPopulation.AffinityName, -PopulationEnumerator.DragInfo.Quantity, target.ColonizedPlanet.GUID);
		activePlayerController.PostOrder(order);
		Gui.PlaySound(3995056779u);
	}

	void IDragDropClient.OnDragDropCancelled()
	{
		this.Dirty = true;
	}

	public override void Load()
	{
		base.Load();
		// The window is fetched once here and reused by StartDrag for its population drag item.
		// Unload clears it.
		this.dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
	}

	public override void Unload()
	{
		this.dragDropWindow = null;
		base.Unload();
	}

	public void Bind(Spaceport spaceport)
	{
		// Unbinding first detaches the previous spaceport's handlers and any pending
		// selection-window handler before the new spaceport is attached.
		this.Unbind();
		Gui.AssertNotNull(spaceport);
		this.Spaceport = spaceport;
		this.SpaceportPopulationEnumerator.Bind(spaceport, base.gameObject);
	}

	public void Unbind()
	{
		// The selection window and its cancel handler are also dropped, so a later cancel does not
		// call back into a panel whose spaceport is null.
		this.SpaceportPopulationEnumerator.Unbind();
		if (this.selectionWindow != null)
		{
			this.selectionWindow.OnCanceled -= this.SelectionWindow_OnCanceled;
		}
		this.Spaceport = null;
		this.selectionWindow = null;
	}

	public override bool CanBeShown()
	{
		// The panel stays hidden unless a spaceport is bound and reports itself available.
		return base.CanBeShown() && this.Spaceport != null && this.Spaceport.IsAvailable();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.SpaceportPopulationEnumerator.RefreshNow();
		// With a destination, the blink is stopped and reset. A full destination turns the label
		// to the unaffordable colour and adds a population-full failure to the tooltip. With no
		// destination, the no-destination text is shown and the blink triggers on its own.
		if (this.Spaceport.CurrentDestination != null)
		{
			this.DestinationLabel.Text = this.Spaceport.CurrentDestination.LocalizedName;
			this.DestinationBlink.ModifierItems[0].AutoTrigger = false;
			this.DestinationBlink.ModifierItems[0].Reset(true);
			if (this.Spaceport.CurrentDestination.PopulationCount < this.Spaceport.CurrentDestination.MaximumPopulationCount)
			{
				this.DestinationLabel.TintColor = Gui.GetColor("ColorLabelVariable", false);
				this.ButtonTooltip.Content = "%SpaceportSelectDestinationButtonDescription";
			}
			else
			{
				this.DestinationLabel.TintColor = Gui.GetColor("UnaffordableCost", false);
				this.ButtonTooltip.Content = Gui.FormatFailure("%SpaceportSelectDestinationButtonDescription", FailureFlags.SystemPopulationFull, null, null, null);
			}
		}
		else
		{
			this.DestinationLabel.Text = Gui.Localize(SpaceportSidePanel.NoDestinationLocalizationKey);
			this.DestinationBlink.ModifierItems[0].AutoTrigger = true;
			this.DestinationLabel.TintColor = Gui.GetColor("ColorLabelVariable", false);
			this.ButtonTooltip.Content = "%SpaceportSelectDestinationButtonDescription";
		}
		// nextLevelCapacity is the capacity the next system level grants, quoted in the locked-slot tooltip.
		// Example: level 2 looks up "StarSystemImprovementLevel3" and takes the first
		// SpaceportCapacity modifier whose value parses as an int. At max level, or with no
		// descriptor or no parsable value, nextLevelCapacity stays 0.
		int count = this.SpaceportPopulationEnumerator.AgeTransform.Children.Count;
		int nextLevelCapacity = 0;
		if (!this.Spaceport.StarSystem.IsLevelMax)
		{
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			StaticString key = SpaceportSidePanel.SystemLevelDescriptorPrefix + (this.Spaceport.StarSystem.Level + 1);
			SimulationDescriptor simulationDescriptor;
			if (database.TryGetValue(key, out simulationDescriptor))
			{
				for (int i = 0; i < simulationDescriptor.SimulationModifierDescriptors.Length; i++)
				{
					Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = simulationDescriptor.SimulationModifierDescriptors[i] as Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
					if (singleSimulationModifierDescriptor != null && singleSimulationModifierDescriptor.TargetPropertyName == SpaceportSidePanel.SpaceportCapacityProperty && int.TryParse(singleSimulationModifierDescriptor.Value, out nextLevelCapacity))
					{
						break;
					}
				}
			}
		}
		// Each slot's tooltip is anchored to the panel. Locked empty slots quote
		// nextLevelCapacity, other empty slots and occupied slots get fixed texts.
		for (int j = 0; j < count; j++)
		{
			PopulationMarker component = this.SpaceportPopulationEnumerator.AgeTransform.Children[j].GetComponent<PopulationMarker>();
			AgeTooltip ageTooltip = component.AgeTransform.AgeTooltip;
			ageTooltip.Anchor = base.AgeTransform;
			if (component.GuiPopulation == null)
			{
				if (component.Locked)
				{
					ageTooltip.Content = Gui.Localize("%SpacePortLockedPopulationSlotDescription", nextLevelCapacity);
				}
				else
				{
					ageTooltip.Content = "%SpacePortEmptyPopulationSlotDescription";
				}
			}
			else
			{
				ageTooltip.Content = "%SpacePortSelectedPopulationSlotDescription";
			}
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The enumerator is shown and hidden with the same instant flag as the panel.
		this.SpaceportPopulationEnumerator.Show(instant);
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.SpaceportPopulationEnumerator.Hide(instant);
	}

	/// <summary>
	/// Collects the population drop targets from the system-management planet labels and starts a
	/// drag with this panel passed as client and the loaded population drag item as the visual.
	/// </summary>
	private void StartDrag()
	{
		List<IDragDropTarget> dragDropTargets = new List<IDragDropTarget>();
		PlanetLabelsWindow_SystemManagement window = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(true);
		foreach (IDragDropTarget item in window.GetPopulationDragDropTargets())
		{
			dragDropTargets.Add(item);
		}
		Gui.GuiService.GetWindow<DragDropWindow>(true).StartDragDrop(this, this.dragDropWindow.PopulationDraggedItem, dragDropTargets, null, false);
		Gui.PlaySound(1470023274u);
	}

	/// <summary>
	/// Each call re-fetches the selection window and attaches the cancel handler. Selection and
	/// cancellation each detach it again.
	/// </summary>
	private void OnDestinationButtonCb(GameObject obj = null)
	{
		this.selectionWindow = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(true);
		this.selectionWindow.ValidDelegate = new SystemSelectionModalWindow.ValidationDelegate(this.DestinationValidator);
		this.selectionWindow.SelectDelegate = new SystemSelectionModalWindow.SelectionDelegate(this.OnDestinationSelected);
		this.selectionWindow.Purpose = "SpaceportDestination";
		this.selectionWindow.OnCanceled += this.SelectionWindow_OnCanceled;
		Gui.GuiService.ShowWindow(this.selectionWindow, false);
	}

	/// <summary>
	/// Only colonies other than the spaceport's own system are valid. The failure key is built from
	/// the failing flag's name, and an empty key means valid.
	/// </summary>
	private bool DestinationValidator(ColonizedStarSystem starSystem, out string failureDescription)
	{
		if (starSystem.State != StarSystemState.Colony)
		{
			failureDescription = "%Failure" + FailureFlags.StarSystemStateIsntColony.ToString() + "Description";
		}
		else if (starSystem == this.Spaceport.StarSystem)
		{
			failureDescription = "%Failure" + FailureFlags.SpaceportDestinationIsPosition.ToString() + "Description";
		}
		else
		{
			failureDescription = string.Empty;
		}
		return failureDescription == string.Empty;
	}

	private void OnDestinationSelected(ColonizedStarSystem starSystem)
	{
		// A null system, as passed on cancel, is sent as GameEntityGUID.Zero. The order uses the
		// spaceport system's empire index and goes through the player empire's client controller.
		GameEntityGUID destinationGuid = (starSystem != null) ? starSystem.GUID : GameEntityGUID.Zero;
		OrderSetSpaceportDestination order = new OrderSetSpaceportDestination(this.Spaceport.StarSystem.Empire.Index, this.Spaceport.StarSystem.GUID, destinationGuid);
		Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		this.selectionWindow.OnCanceled -= this.SelectionWindow_OnCanceled;
	}

	private void SelectionWindow_OnCanceled()
	{
		// Cancelling is handled as choosing no destination, so it also posts an order.
		this.OnDestinationSelected(null);
		this.selectionWindow.OnCanceled -= this.SelectionWindow_OnCanceled;
	}

	private void Spaceport_OnPopulationChanged()
	{
		this.Dirty = true;
	}

	private void Spaceport_OnDestinationChanged()
	{
		this.Dirty = true;
	}

	public PopulationEnumerator SpaceportPopulationEnumerator;

	public AgePrimitiveLabel DestinationLabel;

	public AgeModifierSet DestinationBlink;

	public AgeTooltip ButtonTooltip;

	private static readonly StaticString NoDestinationLocalizationKey = "%SpaceportNoDestinationTitle";

	private static readonly string SystemLevelDescriptorPrefix = "StarSystemImprovementLevel";

	private static readonly StaticString SpaceportCapacityProperty = "SpaceportCapacity";

	private DragDropWindow dragDropWindow;

	private Spaceport privateSpaceport;

	/// <summary>
	/// Holds the panel's screen rectangle captured in OnDragDropStarted and used for hover tests.
	/// </summary>
	private Rect globalPosition;

	/// <summary>
	/// This is set when the destination selector opens and cleared by Unbind.
	/// </summary>
	private SystemSelectionModalWindow selectionWindow;
}
