/*
 * Shows a modal list of garrison targets grouped into one card per displayed empire, lets the
 * player pick one and raises TargetSelected or SelectionCanceled. ShowTargets binds the cards,
 * posts a planning-encounter order for the orbit with the player's empire index and opens the
 * window. Hiding unbinds the cards and posts the same order with -1 to clear it. At most
 * MaxCardNumber cards are visible at once, the previous and next buttons slide that run one card
 * at a time, and the window closes itself when the turn ends.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Base.Simulation.Game.Orders.GameClient;

public class TargetSelectionModalWindow : GuiModalWindow
{
	public GuiRadioGroup CardRadioGroup;

	public AgeTransform EmpireCardsTable;

	public Transform EmpireCardPrefab;

	public AgeTransform SelectorGroup;

	public AgeControlButton PreviousButton;

	public AgeControlButton NextButton;

	public AgePrimitiveLabel PositionLabel;

	public AgeControlButton ValidateButton;

	public readonly int MaxCardNumber = 4;

	public readonly float MaxCardHeight = 372f;

	public readonly string PositionFormat = "{0}/{1}";

	/// <summary>
	/// Non-zero only while a planning-encounter order for this orbit is outstanding, so OnEndHide
	/// knows whether to post the clearing order.
	/// </summary>
	private GameEntityGUID gameNodeGUID;

	private IEndTurnService endTurnService;

	private List<EntityActionContext_Garrison> targets = new List<EntityActionContext_Garrison>();

	private List<int> targetEmpireIndices = new List<int>();

	private List<Fleet> fleetsListCache = new List<Fleet>();

	private int currentSelection = -1;

	public event Action<EntityActionContext_Garrison> TargetSelected;
	public event Action SelectionCanceled;

	private int TotalCardCount => targetEmpireIndices.Count;

	private IEndTurnService EndTurnService
	{
		get
		{
			return endTurnService;
		}
		set
		{
			// The setter moves the GameClientStateChange subscription from the old service to the
			// new one, so assigning null in OnEndHide detaches the handler.
			if (endTurnService != null)
			{
				endTurnService.GameClientStateChange -= IEndTurnService_GameClientStateChange;
			}
			endTurnService = value;
			if (endTurnService != null)
			{
				endTurnService.GameClientStateChange += IEndTurnService_GameClientStateChange;
			}
		}
	}

	private float RealMaxCardHeight => MaxCardHeight * AgeUtils.CurrentUpscaleFactor();

	public void ShowTargets(List<EntityActionContext_Garrison> targets, GameNode orbit)
	{
		this.targets = targets;
		BindCards();
		// Both the radio group and the local copy are reset, so the first click on any card counts
		// as a new selection rather than a confirmation.
		CardRadioGroup.CurrentSelection = -1;
		currentSelection = -1;
		CardRadioGroup.Load();
		RefreshButtonsState();
		gameNodeGUID = orbit.GUID;
		OrderSetEmpirePlanningEncounter order = new OrderSetEmpirePlanningEncounter(orbit.GUID, Gui.GetActivePlayerController().Empire.Index);
		Gui.GetActivePlayerController().PostOrder(order);
		Gui.GuiService.ShowWindow(this);
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		EndTurnService = Services.GetService<IEndTurnService>();
	}

	protected override void OnEndHide()
	{
		EmpireFleetCard[] fleetCards = CardRadioGroup.TogglesTable.GetComponentsInChildren<EmpireFleetCard>();
		foreach (EmpireFleetCard empireFleetCard in fleetCards)
		{
			empireFleetCard.Unbind();
		}
		if (gameNodeGUID != GameEntityGUID.Zero)
		{
			OrderSetEmpirePlanningEncounter order = new OrderSetEmpirePlanningEncounter(gameNodeGUID, -1);
			Gui.GetActivePlayerController().PostOrder(order);
			gameNodeGUID = GameEntityGUID.Zero;
		}
		base.OnEndHide();
		EndTurnService = null;
	}

	protected override void OnCancelCb(GameObject sender = null)
	{
		if (this.SelectionCanceled != null)
		{
			this.SelectionCanceled();
		}
		base.OnCancelCb(sender);
	}

	private void BindCards()
	{
		targetEmpireIndices.Clear();
		for (int i = 0; i < targets.Count; i++)
		{
			// Targets from the same empire collapse into one entry in first-seen order; e.g.
			// garrisons of empires 2, 5, 2 give indices [2, 5].
			int index = targets[i].Garrison.DisplayedEmpire.Index;
			if (!targetEmpireIndices.Contains(index))
			{
				targetEmpireIndices.Add(index);
			}
		}
		EmpireCardsTable.ReserveChildren(targetEmpireIndices.Count, EmpireCardPrefab, "EmpireFleets");
		EmpireCardsTable.RefreshChildrenIList(targetEmpireIndices, RefreshEmpireCard);
		AdjustSizeAndPosition();
	}

	private void RefreshEmpireCard(AgeTransform child, int empireIndex, int index)
	{
		EmpireFleetCard component = child.GetComponent<EmpireFleetCard>();
		Gui.AssertNotNull(component);
		// The cache is cleared and refilled for each card with only the targets whose garrison is
		// a Fleet of that card's empire.
		fleetsListCache.Clear();
		for (int i = 0; i < targets.Count; i++)
		{
			Fleet fleet = targets[i].Garrison as Fleet;
			if (fleet != null && fleet.DisplayedEmpire.Index == empireIndex)
			{
				fleetsListCache.Add(fleet);
			}
		}
		component.Bind(Gui.GuiWrapperProviderService.GetGuiEmpire(empireIndex), fleetsListCache);
	}

	private void AdjustSizeAndPosition()
	{
		int shownCardCount = Math.Min(TotalCardCount, MaxCardNumber);
		// Width comes from the first child, so at least one target is expected; e.g. 3 shown cards
		// of width 100 with spacing 10 give 3*100 + 2*10 = 320.
		float width = EmpireCardsTable.Children[0].Width;
		float horizontalSpacing = EmpireCardsTable.HorizontalSpacing;
		EmpireCardsTable.Width = shownCardCount * width + (shownCardCount - 1) * horizontalSpacing;
		for (int i = 0; i < EmpireCardsTable.Children.Count; i++)
		{
			EmpireCardsTable.Children[i].Visible = (i < shownCardCount);
		}
		EmpireCardsTable.ArrangeChildren(false);
		EmpireCardsTable.CenterOnParentHorizontally();
		float cardHeight = 0f;
		// All cards take the tallest required height, each capped at RealMaxCardHeight, so the row
		// stays aligned.
		for (int j = 0; j < TotalCardCount; j++)
		{
			float requiredHeight = Mathf.Min(RealMaxCardHeight, EmpireCardsTable.Children[j].GetComponent<EmpireFleetCard>().RequiredHeight);
			if (cardHeight < requiredHeight)
			{
				cardHeight = requiredHeight;
			}
		}
		for (int k = 0; k < TotalCardCount; k++)
		{
			EmpireCardsTable.Children[k].Height = cardHeight;
		}
		EmpireCardsTable.Height = cardHeight;
		EmpireCardsTable.CenterOnParentVertically();
		RefreshSelector();
	}

	private void RefreshSelector()
	{
		// Highest possible index of the first visible card; e.g. 6 cards with 4 shown gives 2, so
		// the selector appears and the label runs from 1/3 to 3/3.
		int lastFirstIndex = TotalCardCount - MaxCardNumber;
		SelectorGroup.Visible = (lastFirstIndex > 0);
		if (SelectorGroup.Visible)
		{
			int firstCardShownIndex = GetFirstCardShownIndex();
			PositionLabel.Text = string.Format(PositionFormat, firstCardShownIndex + 1, lastFirstIndex + 1);
			PreviousButton.Enable = (firstCardShownIndex > 0);
			NextButton.Enable = (firstCardShownIndex < lastFirstIndex);
		}
	}

	/// <summary>
	/// Visible cards always form one contiguous run, so the first visible child is the scroll
	/// position; -1 means none is visible.
	/// </summary>
	private int GetFirstCardShownIndex()
	{
		for (int i = 0; i < EmpireCardsTable.Children.Count; i++)
		{
			if (EmpireCardsTable.Children[i].Visible)
			{
				return i;
			}
		}
		return -1;
	}

	private void RefreshButtonsState()
	{
		ValidateButton.Enable = (CardRadioGroup.CurrentSelection >= 0);
	}

	private void OnCardSelected(int selection)
	{
		RefreshButtonsState();
		// Clicking the already selected card a second time confirms it.
		if (selection != currentSelection)
		{
			currentSelection = selection;
		}
		else
		{
			OnValidateCb();
		}
	}

	private void OnValidateCb(GameObject sender = null)
	{
		if (this.TargetSelected != null)
		{
			EmpireFleetCard card = CardRadioGroup.CurrentToggle.GetComponent<EmpireFleetCard>();
			// The chosen card is matched back to a target by comparing each garrison's GUID with
			// the card's first defender GUID; the window hides whether or not a match is found.
			EntityActionContext_Garrison entityActionContext_Garrison = targets.Find((EntityActionContext_Garrison garrison) => garrison.Garrison.GUID == card.FirstDefenderGUID);
			if (entityActionContext_Garrison != null)
			{
				this.TargetSelected(entityActionContext_Garrison);
			}
			else
			{
				Gui.LogWarning("No target selected in {0}", GetType());
			}
		}
		Gui.GuiService.HideWindow(this);
	}

	private void ShowOtherCards(int delta)
	{
		int firstCardShownIndex = GetFirstCardShownIndex();
		int count = EmpireCardsTable.Children.Count;
		if (0 <= firstCardShownIndex && firstCardShownIndex < count)
		{
			// RefreshSelector disables the buttons at the ends, which keeps newFirstIndex between
			// 0 and TotalCardCount minus MaxCardNumber.
			int newFirstIndex = firstCardShownIndex + delta;
			for (int i = 0; i < EmpireCardsTable.Children.Count; i++)
			{
				EmpireCardsTable.Children[i].Visible = (newFirstIndex <= i && i < newFirstIndex + MaxCardNumber);
			}
		}
		RefreshSelector();
	}

	private void OnPreviousClickCb(GameObject sender = null)
	{
		ShowOtherCards(-1);
	}

	private void OnNextClickCb(GameObject sender = null)
	{
		ShowOtherCards(1);
	}

	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_Ended))
		{
			// The GUID is cleared first so OnEndHide posts no clearing order after the turn has
			// ended.
			gameNodeGUID = GameEntityGUID.Zero;
			Gui.GuiService.HideWindow(this);
		}
	}
}
