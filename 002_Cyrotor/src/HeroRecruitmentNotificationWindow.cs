/*
 * Shows a hero recruitment choice as a row of hero cards, lets the player pick one, and posts the
 * recruit order. Refresh reads the choice from the bound notification and binds one card per hero
 * definition name. Clicking a card toggles the selection, syncs the card toggles and caption, and
 * posts a preparation order. Validating or double-clicking posts the recruit order and dismisses
 * the notification, and ChoiceIsBeingProcessed blocks a second recruit order until the ticket
 * callback clears it. The end-turn service subscription enables the cards only in ready client
 * states and marks the window dirty at turn begin.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;
public class HeroRecruitmentNotificationWindow : NotificationWindow
{
	public Transform HeroCardPrefab;

	public AgeTransform HeroCardsTable;

	public AgeControlButton ValidateButton;

	public AgePrimitiveLabel RecruitementCaption;

	public DepartmentOfEducation.HeroChoice Choice;

	/// <summary>
	/// Only set through the EndTurnService property, so the GameClientStateChange subscription
	/// stays paired with the stored reference.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> endTurnService;

	public StaticString SelectedHeroDefinitionName
	{
		get;
		private set;
	}

	/// <summary>
	/// True from posting a recruit order until OnOrderProcessed runs; while it is set, OnValidateCb
	/// logs and returns without posting.
	/// </summary>
	public bool ChoiceIsBeingProcessed
	{
		get;
		private set;
	}

	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.endTurnService;
		}
		// Detaches the handler from the previous service before storing the new one, so assigning
		// null, as OnGameReleasing does, leaves no subscription behind.
		set
		{
			if (this.endTurnService != null && this.endTurnService.Target != null)
			{
				this.endTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			}
			this.endTurnService = value;
			if (this.endTurnService != null && this.endTurnService.Target != null)
			{
				this.endTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The button invokes its target by name, so this string must match the OnValidateCb method
		// on this GameObject.
		this.ValidateButton.OnActivateObject = base.gameObject;
		this.ValidateButton.OnActivateMethod = "OnValidateCb";
		yield break;
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// A new game starts with no order in flight and the card table accepting input until a
		// client state change says otherwise.
		this.ChoiceIsBeingProcessed = false;
		this.HeroCardsTable.Enable = true;
		// The callback runs once the service is available, and assigning through the property
		// subscribes to its state changes.
		yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate(Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
		{
			this.EndTurnService = serviceWeakRef;
		});
		yield break;
	}

	protected override void OnGameReleasing()
	{
		this.EndTurnService = null;
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Each show starts with no hero selected, so the validate button is disabled on the next
		// Refresh.
		this.SelectedHeroDefinitionName = null;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.UnbindHeroCards();
	}

	protected override void Refresh()
	{
		base.Refresh();
		NotificationHeroRecruitment notificationHeroRecruitment = this.GuiNotification as NotificationHeroRecruitment;
		this.Choice = notificationHeroRecruitment.Choice;
		Game.Assert(this.Choice != null);
		// An empty choice cannot be shown: the error is logged, Choice is cleared and the
		// notification is dismissed before any card is bound.
		if (this.Choice.HeroDefinitionReferences.Length == 0)
		{
			Gui.LogError("A hero choice cannot have 0 options.");
			this.Choice = null;
			Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, false);
			return;
		}
		this.ValidateButton.Enable = (this.SelectedHeroDefinitionName != null);
		// ReserveChildren makes sure the table has one child per hero name, built from
		// HeroCardPrefab, before RefreshChildrenIList binds each name to its child through
		// BindHeroCard.
		this.HeroCardsTable.ReserveChildren(this.Choice.HeroDefinitionReferences.Length, this.HeroCardPrefab, "HeroRecruitmentCard");
		this.HeroCardsTable.RefreshChildrenIList<StaticString>(this.Choice.HeroDefinitionReferences, new AgeTransform.RefreshTableItem<StaticString>(this.BindHeroCard));
		this.HeroCardsTable.ArrangeChildren(false);
		// Shifts the row left by half its arranged width to centre it on its anchor; for example,
		// a 600 pixel row gets an offset of -300.
		this.HeroCardsTable.PixelOffsetLeft = -0.5f * this.HeroCardsTable.Width;
		// The hiring caption stays hidden until a card click decides whether it applies.
		this.RecruitementCaption.Visible = false;
	}

	private void BindHeroCard(AgeTransform tableItem, StaticString heroDefinitionName, int index)
	{
		HeroDetailedCard component = tableItem.GetComponent<HeroDetailedCard>();
		if (component != null)
		{
			// Rebinds only when the card is empty or shows a different hero, so refreshing with
			// the same names keeps the existing bindings; Refresh runs in both cases.
			if (component.GuiHero == null || component.GuiHero.Name != heroDefinitionName)
			{
				// A single click routes to OnHeroCardCb and a double click to OnHeroDoubleClickCb;
				// index is the card's position in HeroDefinitionReferences.
				component.Bind(new GuiHero(heroDefinitionName), new HeroDetailedCard.SelectionDelegate(this.OnHeroCardCb), new HeroDetailedCard.SelectionDelegate(this.OnHeroDoubleClickCb), index, false, false);
				component.BindPortrait(null);
			}
			component.Refresh();
		}
	}

	private void UnbindHeroCards()
	{
		// Called from OnEndHide to release each card's hero binding and portrait once the window
		// is hidden.
		HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
		if (heroCards != null)
		{
			for (int i = 0; i < heroCards.Length; i++)
			{
				heroCards[i].Unbind();
				heroCards[i].UnbindPortrait();
			}
		}
	}

	private void OnHeroCardCb(HeroDetailedCard heroCard)
	{
		StaticString name = heroCard.GuiHero.Name;
		// Clicking the already selected card deselects it, while clicking another card moves the
		// selection to it.
		if (this.SelectedHeroDefinitionName != name)
		{
			this.SelectedHeroDefinitionName = name;
		}
		else
		{
			this.SelectedHeroDefinitionName = null;
		}
        this.ValidateButton.AgeTransform.Enable = (this.SelectedHeroDefinitionName != null);
		this.RecruitementCaption.Visible = false;
		GuiPolitics guiPolitics = new GuiPolitics(heroCard.GuiHero.HeroPolitics.PoliticsDefinition);
		// The caption appears only when the hero's politics have a senator with no representative
		// hero yet, and it names that politics title.
		if (guiPolitics.Senator != null && guiPolitics.Senator.RepresentativeHero == null)
		{
			this.RecruitementCaption.Visible = true;
			this.RecruitementCaption.Text = Gui.Localize("%NotificationHeroRecruitmentHiringCaptionTitle", new object[]
			{
				guiPolitics.Title
			});
		}
		// Sets each card's toggle from the selection, so at most one toggle is on, and none after
		// a deselect.
		HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
		for (int i = 0; i < heroCards.Length; i++)
		{
			heroCards[i].Toggle.State = (heroCards[i].GuiHero != null && heroCards[i].GuiHero.Name == this.SelectedHeroDefinitionName);
		}
		// Posted on every click, including a deselecting one, with the choice's gauge index and
		// the clicked card's index.
		Order order = new OrderPrepareHeroChoice(Gui.PlayerEmpire.Index, this.Choice.GaugeIndex, heroCard.CardIndex);
		Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
	}

	private void OnHeroDoubleClickCb(HeroDetailedCard heroCard)
	{
		// Sets the selection directly instead of toggling it, so a double click validates that
		// hero even if it was already selected.
		this.SelectedHeroDefinitionName = heroCard.GuiHero.Name;
		this.OnValidateCb(this.ValidateButton.gameObject);
	}

	private void OnValidateCb(GameObject obj)
	{
		// With no hero selected there is nothing to recruit.
		if (StaticString.IsNullOrEmpty(this.SelectedHeroDefinitionName))
		{
			return;
		}
		if (this.ChoiceIsBeingProcessed)
		{
			Gui.Log("[Heroes] User clicked on Hero card in recruitment window before order was processed.");
			return;
		}
		// Set before posting, so a second validation arriving before the ticket is raised is
		// ignored.
		this.ChoiceIsBeingProcessed = true;
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Ticket ticket;
		Order order = new OrderRecruitHero(Gui.PlayerEmpire.Index, this.SelectedHeroDefinitionName, this.Choice.GaugeIndex);
		// OnOrderProcessed is the ticket callback, and it clears ChoiceIsBeingProcessed.
		playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
		// The notification is dismissed right after posting, without waiting for the order's
		// result.
		Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, false);
		this.SelectedHeroDefinitionName = null;
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (base.Visible)
		{
			Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
		}
	}

	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Cards accept input only while the client state is ready; at turn begin the window is
		// marked dirty so Refresh rebinds the current choice.
		this.HeroCardsTable.Enable = Gui.GuiGameWindowService.IsClientStateReady(e.GameClientStateType);
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.Dirty = true;
		}
	}

	private void OnOrderProcessed(object sender, TicketRaisedEventArgs eventArgs)
	{
		this.ChoiceIsBeingProcessed = false;
	}
}
