/*
 * Shows the inspected empire's active heroes as a sliding row of hero cards with a strip of
 * navigation pills, plus buttons to heal, inspect, assign, unassign and create fleets.
 * Education-department events, selected-hero events and end-turn state changes only set Dirty, and
 * Refresh rebuilds everything from ActiveHeroes using the selected index. Card clicks, pills,
 * input actions and the mouse wheel all go through OnHeroCardCb, which stores the index and
 * animates the row. Actions post orders to a player controller, some after a selection modal calls
 * back into the validation and selection handlers. Load adds the side panels and subscribes to
 * game changes, and Unload undoes that.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// Implements IGameplayLockedScreen through IsAccessible and InaccessibilityFailureInfo below.
/// </summary>
public class AcademyScreen : GuiScreen, IGameplayLockedScreen
{
	public Transform AcademyInfoSidePanelPrefab;

	public Transform HeroUnlockSidePanelPrefab;

	public Transform HeroCardPrefab;

	public AgeTransform HeroCardsTable;

	public AgeTransform HeroCardsTableContainer;

	public Transform HeroPillPrefab;

	public AgeTransform HeroPillsTable;

	public AgeTransform HeroNavigationLeftButton;

	public AgeTransform HeroNavigationRightButton;

	public AgePrimitiveLabel HeroNavigationIndexLabel;

	public AgeTransform HeroButtonsGroup;

	public AgeTransform HeroHealButton;

	public AgePrimitiveLabel HeroHealButtonLabel;

	public AgeTransform HeroInspectButton;

	public AgeTransform HeroAssignFleetButton;

	public AgeTransform HeroAssignSystemButton;

	public AgeTransform HeroCreateFleetButton;

	public AgeTransform HeroUnassignButton;

	public AgeTransform HeroShowAssignmentLocationButton;

	/// <summary>
	/// Sets the size of the pill window in RefreshHeroPill: with 8, pills up to 4 places from the
	/// selection stay visible, and the first or last 8 stay visible near either end.
	/// </summary>
	public int MaxPillsCount = 8;

	private AcademyInfoSidePanel academyInfoSidePanel;

	private HeroUnlockSidePanel heroUnlockSidePanel;

	private SidePanel[] heroRelatedSidePanels;

	/// <summary>
	/// A position in Heroes, not a hero identifier. Refresh turns it into SelectedHero, and it is
	/// reset to 0 when a game is created.
	/// </summary>
	private int selectedHeroId;

	private Hero selectedHero;

	private Empire inspectedEmpire;

	private DepartmentOfEducation departmentOfEducation;

	private IEndTurnService privateEndTurnService;

	/// <summary>
	/// Holds an already-occupied target while the replacement confirmation box is open.
	/// OnConfirmAssign reads it and then clears it.
	/// </summary>
	private IHeroAssignation temporaryAssignation;

	public ReadOnlyCollection<Hero> Heroes { get; private set; }

	/// <summary>
	/// The setter moves the property-change and assignment subscriptions from the old hero to the
	/// new one, so only the selected hero's changes dirty the screen.
	/// </summary>
	public Hero SelectedHero
	{
		get
		{
			return this.selectedHero;
		}
		set
		{
			if (this.selectedHero != null)
			{
				this.selectedHero.HeroPropertyChange -= this.Hero_HeroPropertyChange;
				this.selectedHero.OnAssigned -= this.Hero_OnAssigned;
			}
			this.selectedHero = value;
			if (this.selectedHero != null)
			{
				this.selectedHero.HeroPropertyChange += this.Hero_HeroPropertyChange;
				this.selectedHero.OnAssigned += this.Hero_OnAssigned;
			}
		}
	}

	public Academy Academy { get; private set; }

	/// <summary>
	/// Academy is set only by the GameLaunched event. After that, any one of these unlocks the
	/// screen: recruitment unlocked, academy discovered, or at least one active hero. This checks
	/// the player empire's department, not the inspected one.
	/// </summary>
	public bool IsAccessible
	{
		get
		{
			DepartmentOfEducation playerEducation = Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>();
			Gui.AssertNotNull(playerEducation);
			return this.Academy != null && (playerEducation.HeroRecruitmentUnlocked || this.Academy.HasBeenDiscovered || playerEducation.ActiveHeroes.Count != 0);
		}
	}

	/// <summary>
	/// Always reports NoHeroesInDepartment, whichever condition of IsAccessible failed.
	/// </summary>
	public FailureInfo InaccessibilityFailureInfo
	{
		get
		{
			return new FailureInfo(FailureFlags.NoHeroesInDepartment);
		}
	}

	/// <summary>
	/// The setter moves the state-change subscription. OnBeginShow assigns the service and
	/// OnEndHide clears it, so turn-state refreshes happen only while the screen is shown.
	/// </summary>
	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// Previous and Next are taken only when the matching arrow is enabled and the card slide is
	/// not animating. Otherwise the action goes on to the base handler.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.Previous && this.HeroNavigationLeftButton.Enable && !this.HeroCardsTable.AgeFirstModifierSet.ModifiersRunning)
		{
			this.OnPreviousCb();
			return true;
		}
		if (inputAction == InputAction.Next && this.HeroNavigationRightButton.Enable && !this.HeroCardsTable.AgeFirstModifierSet.ModifiersRunning)
		{
			this.OnNextCb();
			return true;
		}
		return base.HandleInput(inputAction);
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		this.selectedHeroId = 0;
		if (this.HeroCardsTable.Children.Count > 0)
		{
			HeroDetailedCard card = this.HeroCardsTable.Children[0].GetComponent<HeroDetailedCard>();
			// Centers the first card: container width minus card width, halved, then divided by
			// the upscale factor. With a 1200 container, a 400 card and factor 1, the offset is
			// 400.
			this.HeroCardsTable.PixelOffsetLeft = (this.HeroCardsTableContainer.Width - card.AgeTransform.Width) / (2f * AgeUtils.CurrentUpscaleFactor());
		}
		yield break;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.sidePanelsWindow.ShowSidePanels(this.heroRelatedSidePanels);
		this.sidePanelsWindow.ShowTransition();
		this.EndTurnService = Services.GetService<IEndTurnService>();
		// Refreshes before indexing, so Heroes is filled from the department before selectedHeroId
		// is range-checked.
		base.RefreshNow();
		if (this.selectedHeroId >= 0 && this.selectedHeroId < this.Heroes.Count)
		{
			HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
			// Assumes card order matches Heroes order, so the same index picks the selected hero's
			// card. Re-selecting it re-centers the row.
			HeroDetailedCard card = heroCards[this.selectedHeroId];
			this.OnHeroCardCb(card);
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.sidePanelsWindow.HideSidePanels(this.heroRelatedSidePanels);
	}

	protected override void OnEndHide()
	{
		this.EndTurnService = null;
		base.OnEndHide();
		// Cards and pills are unbound on hide. RefreshHeroCard binds a card again when its GuiHero
		// is null or holds a different hero.
		this.UnbindHeroCards();
		this.UnbindHeroPills();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.Heroes = this.departmentOfEducation.ActiveHeroes;
		// If the index is out of range, for example index 3 after dropping to 3 heroes, nothing is
		// selected and the no-selection button layout applies.
		if (this.selectedHeroId >= 0 && this.selectedHeroId < this.Heroes.Count)
		{
			this.SelectedHero = this.Heroes[this.selectedHeroId];
		}
		else
		{
			this.SelectedHero = null;
		}
		// Makes sure there is one card per hero. RefreshChildrenIList then calls RefreshHeroCard
		// with each hero and its index.
		this.HeroCardsTable.ReserveChildren(this.Heroes.Count, this.HeroCardPrefab, "AcademyHeroCard");
		this.HeroCardsTable.RefreshChildrenIList(this.Heroes, new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroCard));
		this.HeroCardsTable.ArrangeChildren(false);
		// With 5 heroes and index 4, left is enabled and right is not (4 < 4 is false). With no
		// heroes, both are disabled.
		this.HeroNavigationLeftButton.Enable = (this.selectedHeroId > 0);
		this.HeroNavigationRightButton.Enable = (this.selectedHeroId < this.Heroes.Count - 1);
		if (this.Heroes.Count > 0)
		{
			this.HeroNavigationIndexLabel.Visible = true;
			// Builds the localized title followed by a 1-based position, for example "3/5" at
			// index 2.
			this.HeroNavigationIndexLabel.Text = Gui.Localize("%AcademyScreenHeroTitle") + " " + (this.selectedHeroId + 1) + "/" + this.Heroes.Count;
			this.HeroPillsTable.Visible = true;
			this.HeroPillsTable.ReserveChildren(this.Heroes.Count, this.HeroPillPrefab, "HeroNavigationPill");
			this.HeroPillsTable.RefreshChildrenIList(this.Heroes, new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroPill));
			this.HeroPillsTable.ArrangeChildren(false);
			// A negative half-width offset centers the pill strip on its anchor.
			this.HeroPillsTable.PixelOffsetLeft = -0.5f * this.HeroPillsTable.Width;
		}
		else
		{
			this.HeroPillsTable.Visible = false;
			this.HeroNavigationIndexLabel.Visible = false;
		}
		// Runs after the block above and decides final pill visibility. With exactly one hero the
		// strip is filled above and then hidden here, so pills appear only for two or more heroes.
		if (this.Heroes.Count > 1)
		{
			this.HeroPillsTable.Visible = true;
			this.HeroPillsTable.ReserveChildren(this.Heroes.Count, this.HeroPillPrefab, "HeroNavigationPill");
			this.HeroPillsTable.RefreshChildrenIList(this.Heroes, new AgeTransform.RefreshTableItem<Hero>(this.RefreshHeroPill));
			this.HeroPillsTable.ArrangeChildren(false);
			this.HeroPillsTable.PixelOffsetLeft = -0.5f * this.HeroPillsTable.Width;
		}
		else
		{
			this.HeroPillsTable.Visible = false;
		}
		if (this.SelectedHero != null)
		{
			// The whole button group is disabled until the game client state reports ready, and
			// EndTurnService_GameClientStateChange dirties the screen so this gets rechecked.
			this.HeroButtonsGroup.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			// A non-null Role means the hero is assigned. Only unassign and show-location are
			// offered, and the unassign tooltip carries the failure reason when unassigning is
			// blocked.
			if (this.SelectedHero.Role != null)
			{
				this.HeroUnassignButton.Visible = true;
				this.HeroShowAssignmentLocationButton.Visible = true;
				this.HeroAssignFleetButton.Visible = false;
				this.HeroAssignSystemButton.Visible = false;
				this.HeroCreateFleetButton.Visible = false;
				FailureInfo failureInfo;
				if (this.SelectedHero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
				{
					this.HeroUnassignButton.AgeTooltip.Content = "%AcademyScreenUnassignButtonDescription";
					this.HeroUnassignButton.Enable = true;
				}
				else
				{
					this.HeroUnassignButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenUnassignButtonDescription", failureInfo);
					this.HeroUnassignButton.Enable = false;
				}
			}
			else
			{
				FailureInfo failureInfo;
				// One CanBeAssigned result and failure info drive all three assign buttons
				// together.
				bool enable = this.SelectedHero.CanBeAssigned(out failureInfo);
				this.HeroUnassignButton.Visible = false;
				this.HeroShowAssignmentLocationButton.Visible = false;
				this.HeroAssignFleetButton.Visible = true;
				this.HeroAssignSystemButton.Visible = true;
				this.HeroCreateFleetButton.Visible = true;
				this.HeroAssignFleetButton.Enable = enable;
				this.HeroAssignFleetButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenAssignToFleetButtonDescription", failureInfo);
				this.HeroAssignSystemButton.Enable = enable;
				this.HeroAssignSystemButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenAssignToStarSystemButtonDescription", failureInfo);
				this.HeroCreateFleetButton.Enable = enable;
				this.HeroCreateFleetButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenCreateFleetButtonDescription", failureInfo);
			}
			DepartmentOfTheTreasury inspectedTreasury = this.inspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
			if (this.SelectedHero.IsInjured())
			{
				float healCost = this.SelectedHero.GetHealCost();
				// The affordability check gets the cost as a negative amount, a withdrawal from
				// EmpireMoney, passed by ref.
				float negatedHealCost = -healCost;
				this.HeroHealButtonLabel.Text = string.Format("{0} ({1} [dustColored])", Gui.Localize("%AcademyScreenHealButtonTitle"), healCost);
				// The healing lock is checked before affordability, so a locked hero shows the
				// lock reason even when the cost is unaffordable.
				if (this.departmentOfEducation.HeroHealingLocked)
				{
					this.HeroHealButton.Enable = false;
					this.HeroHealButton.AgeTooltip.Content = Gui.FormatFailure("%AcademyScreenHealButtonDescription", FailureFlags.HeroHealingIsCurrentlyLocked, null, null, null);
				}
				else if (!inspectedTreasury.IsTransferOfResourcePossible(this.inspectedEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref negatedHealCost))
				{
					this.HeroHealButton.Enable = false;
					this.HeroHealButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenHealButtonDescription", new FailureInfo(FailureFlags.CannotAffordHeroHeal, healCost));
				}
				else
				{
					this.HeroHealButton.Enable = true;
					this.HeroHealButton.AgeTooltip.Content = "%AcademyScreenHealButtonDescription";
				}
			}
			else
			{
				this.HeroHealButtonLabel.Text = "%AcademyScreenHealButtonTitle";
				this.HeroHealButton.AgeTooltip.Content = "%AcademyScreenHealButtonDescription";
				this.HeroHealButton.Enable = false;
			}
		}
		else
		{
			// With no selection the group is disabled, and the assign buttons stay visible as the
			// default layout.
			this.HeroButtonsGroup.Enable = false;
			this.HeroHealButton.Enable = true;
			this.HeroAssignFleetButton.Visible = true;
			this.HeroAssignSystemButton.Visible = true;
			this.HeroCreateFleetButton.Visible = true;
			this.HeroUnassignButton.Visible = false;
			this.HeroShowAssignmentLocationButton.Visible = false;
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// Side panels are added with a frame yielded between steps. heroRelatedSidePanels lists
		// them in the order that OnBeginShow and OnBeginHide show and hide them.
		this.academyInfoSidePanel = this.sidePanelsWindow.AddSidePanel<AcademyInfoSidePanel>(this.AcademyInfoSidePanelPrefab);
		this.academyInfoSidePanel.Load();
		yield return null;
		this.heroUnlockSidePanel = this.sidePanelsWindow.AddSidePanel<HeroUnlockSidePanel>(this.HeroUnlockSidePanelPrefab);
		yield return null;
		this.heroRelatedSidePanels = new SidePanel[]
		{
			this.heroUnlockSidePanel,
			this.academyInfoSidePanel
		};
		this.academyInfoSidePanel.Load();
		GuiButtonAligner[] buttonAligners = base.GetComponentsInChildren<GuiButtonAligner>();
		for (int i = 0; i < buttonAligners.Length; i++)
		{
			GuiButtonAligner guiButtonAligner = buttonAligners[i];
			guiButtonAligner.Align();
		}
		IGameService gameService = Services.GetService<IGameService>();
		Gui.AssertNotNull(gameService);
		// Academy is filled from the GameLaunched event, so this subscription must exist before a
		// game launches.
		gameService.GameChange += this.GameService_GameChange;
		yield break;
	}

	protected override void Unload()
	{
		IGameService gameService = Services.GetService<IGameService>();
		// The game service may already be gone when unloading, so the unsubscribe is skipped when
		// it is null.
		if (gameService != null)
		{
			gameService.GameChange -= this.GameService_GameChange;
		}
		this.academyInfoSidePanel.Unload();
		this.sidePanelsWindow.RemoveSidePanel(this.academyInfoSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.heroUnlockSidePanel);
		this.academyInfoSidePanel = null;
		this.heroUnlockSidePanel = null;
		this.heroRelatedSidePanels = null;
		this.Academy = null;
		this.Heroes = null;
		this.departmentOfEducation = null;
		base.Unload();
	}

	/// <summary>
	/// Binding happens only when the card's hero changes, so repeated refreshes update the card
	/// instead of binding a new GuiHero each time. The toggle follows the selected hero by
	/// reference.
	/// </summary>
	private void RefreshHeroCard(AgeTransform tableItem, Hero hero, int index)
	{
		HeroDetailedCard component = tableItem.GetComponent<HeroDetailedCard>();
		if (component != null)
		{
			if (component.GuiHero == null || component.GuiHero.Hero != hero)
			{
				component.Bind(new GuiHero(hero), new HeroDetailedCard.SelectionDelegate(this.OnHeroCardCb), new HeroDetailedCard.SelectionDelegate(this.OnHeroDoubleClick), index, true, true);
				component.BindPortrait(null);
			}
			component.Refresh();
			component.Toggle.State = (this.selectedHero == hero);
		}
	}

	/// <summary>
	/// Example with MaxPillsCount 8 and 20 heroes: at index 10, pills 6–14 are near the selection.
	/// At index 2, the first window adds up to pill 7, so pills 0–7 show. At index 18, the last
	/// window (index &gt; 12) shows pills 13–19.
	/// </summary>
	private void RefreshHeroPill(AgeTransform tableItem, Hero hero, int index)
	{
		AcademyHeroNavigationPill component = tableItem.GetComponent<AcademyHeroNavigationPill>();
		if (component != null)
		{
			int distanceToSelection = Mathf.Abs(this.selectedHeroId - index);
			bool nearSelection = distanceToSelection <= this.MaxPillsCount / 2;
			bool inFirstWindow = index < this.MaxPillsCount && this.selectedHeroId < this.MaxPillsCount / 2;
			bool inLastWindow = index > this.Heroes.Count - this.MaxPillsCount && this.selectedHeroId >= this.Heroes.Count - this.MaxPillsCount / 2;
			if (nearSelection || inFirstWindow || inLastWindow)
			{
				component.AgeTransform.Visible = true;
				component.Bind(hero, new AcademyHeroNavigationPill.SelectionDelegate(this.OnHeroPillCb), index);
				component.Toggle.State = (index == this.selectedHeroId);
			}
			else
			{
				component.AgeTransform.Visible = false;
			}
		}
	}

	private void UnbindHeroCards()
	{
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

	private void UnbindHeroPills()
	{
		AcademyHeroNavigationPill[] heroPills = this.HeroPillsTable.GetComponentsInChildren<AcademyHeroNavigationPill>();
		if (heroPills != null)
		{
			for (int i = 0; i < heroPills.Length; i++)
			{
				heroPills[i].Unbind();
			}
		}
	}

	/// <summary>
	/// Detaches from the previous department before switching, so stale events stop dirtying the
	/// screen. A null empire only unbinds the side panels and leaves Dirty untouched.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (this.departmentOfEducation != null)
		{
			this.departmentOfEducation.ActiveHeroesCollectionChange -= this.DepartmentOfEducation_ActiveHeroesCollectionChange;
			this.departmentOfEducation.HeroAssigned -= this.DepartmentOfEducation_HeroAssigned;
		}
		this.inspectedEmpire = playerEmpire;
		if (this.inspectedEmpire != null)
		{
			DepartmentOfDomesticAffairs inspectedDomesticAffairs = this.inspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			Gui.AssertNotNull(inspectedDomesticAffairs);
			this.departmentOfEducation = this.inspectedEmpire.GetAgency<DepartmentOfEducation>();
			Game.Assert(this.departmentOfEducation != null);
			this.departmentOfEducation.ActiveHeroesCollectionChange += this.DepartmentOfEducation_ActiveHeroesCollectionChange;
			this.departmentOfEducation.HeroAssigned += this.DepartmentOfEducation_HeroAssigned;
			this.heroUnlockSidePanel.BindInspectedEmpire(this.inspectedEmpire);
			this.academyInfoSidePanel.BindInspectedEmpire(this.inspectedEmpire);
			this.Dirty = true;
			return;
		}
		this.heroUnlockSidePanel.UnbindInspectedEmpire();
		this.academyInfoSidePanel.UnbindInspectedEmpire();
	}

	/// <summary>
	/// This and the handlers below only set Dirty, so several events are folded into one Refresh.
	/// </summary>
	private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfEducation_HeroAssigned(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void Hero_HeroPropertyChange(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void Hero_OnAssigned(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Stores the card's index and animates the first modifier on HeroCardsTable, which must target
	/// PixelOffsetLeft. It runs from the current offset to centredOffset minus the card's X, both
	/// scaled. With centredOffset 400, card X 1600 and factor 1, the target is -1200.
	/// </summary>
	private void OnHeroCardCb(HeroDetailedCard card)
	{
		this.selectedHeroId = card.CardIndex;
		float centredOffset = (this.HeroCardsTableContainer.Width - card.AgeTransform.Width) / (2f * AgeUtils.CurrentUpscaleFactor());
		Gui.Assert(this.HeroCardsTable.AgeFirstModifierSet.ModifierItems.Length >= 1);
		Gui.Assert(this.HeroCardsTable.AgeFirstModifierSet.ModifierItems[0].TargetPropertyName == "PixelOffsetLeft");
		AgeModifierItem ageModifierItem = this.HeroCardsTable.AgeFirstModifierSet.ModifierItems[0];
		ageModifierItem.SetValue(0, this.HeroCardsTable.PixelOffsetLeft / AgeUtils.CurrentUpscaleFactor());
		ageModifierItem.SetValue(1, centredOffset - card.AgeTransform.X / AgeUtils.CurrentUpscaleFactor());
		ageModifierItem.StartAnimation();
		this.Dirty = true;
	}

	/// <summary>
	/// Opens the inspection modal for the double-clicked card's hero.
	/// </summary>
	private void OnHeroDoubleClick(HeroDetailedCard card)
	{
		HeroInspectionModalWindow window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
		window.Bind(card.GuiHero.Hero);
		Gui.GuiService.ShowWindow(window, false);
	}

	/// <summary>
	/// A pill's index selects the card at the same position.
	/// </summary>
	private void OnHeroPillCb(AcademyHeroNavigationPill pill)
	{
		HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
		Gui.Assert(pill.PillIndex < heroCards.Length);
		HeroDetailedCard card = heroCards[pill.PillIndex];
		this.OnHeroCardCb(card);
	}

	/// <summary>
	/// Same as the pill overload, using a raw index.
	/// </summary>
	private void OnHeroPillCb(int pillIndex)
	{
		HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
		Gui.Assert(pillIndex < heroCards.Length);
		HeroDetailedCard card = heroCards[pillIndex];
		this.OnHeroCardCb(card);
	}

	/// <summary>
	/// Clamps the target to the card range, for example index 4 plus 1 with 5 cards stays at 4. The
	/// sound cue plays only when no slide is running.
	/// </summary>
	private void SelectNextCard(int delta)
	{
		int cardIndex = this.selectedHeroId + delta;
		HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
		if (cardIndex >= heroCards.Length)
		{
			cardIndex = heroCards.Length - 1;
		}
		if (cardIndex < 0)
		{
			cardIndex = 0;
		}
		Gui.Assert(cardIndex < heroCards.Length);
		if (!this.HeroCardsTable.ModifiersRunning)
		{
			Gui.PlaySound(1022530662u);
		}
		HeroDetailedCard card = heroCards[cardIndex];
		this.OnHeroCardCb(card);
	}

	private void OnNextCb()
	{
		// Ignored while the slide animation runs, so repeated presses cannot start overlapping
		// animations.
		if (!this.HeroCardsTable.ModifiersRunning)
		{
			this.SelectNextCard(1);
		}
	}

	private void OnPreviousCb()
	{
		// Same animation guard as OnNextCb.
		if (!this.HeroCardsTable.ModifiersRunning)
		{
			this.SelectNextCard(-1);
		}
	}

	private void OnHealCb()
	{
		Game.Assert(this.SelectedHero != null);
		// The heal order is posted through the inspected empire's client controller. Refresh has
		// already gated affordability and the healing lock on the button.
		OrderHealHero order = new OrderHealHero(this.inspectedEmpire.Index, this.SelectedHero.GUID, false);
		this.inspectedEmpire.PlayerControllers.Client.PostOrder(order);
	}

	private void OnInspectCb()
	{
		Game.Assert(this.SelectedHero != null);
		HeroInspectionModalWindow window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
		window.Bind(this.SelectedHero);
		Gui.GuiService.ShowWindow(window, false);
	}

	private void OnAssignToFleetCb()
	{
		// The fleet picker gets the selected hero plus the selection and validity callbacks
		// defined below.
		FleetSelectionModalWindow window = Gui.GuiService.GetWindow<FleetSelectionModalWindow>(true);
		window.Select = new FleetSelectionModalWindow.SelectionDelegate(this.OnHeroAssignationSelected);
		window.CheckValidity = new FleetSelectionModalWindow.ValidityTestDelegate(this.OnHeroAssignationValidityCheck);
		window.Hero = this.SelectedHero;
		Gui.GuiService.ShowWindow(window, false);
	}

	private void OnAssignToSystemCb()
	{
		SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(true);
		window.SelectDelegate = new SystemSelectionModalWindow.SelectionDelegate(this.OnHeroAssignationSelected);
		window.ValidDelegate = new SystemSelectionModalWindow.ValidationDelegate(this.OnHeroAssignationValidate);
		// The same system picker serves assignment and fleet creation; Purpose tells them apart,
		// and here a pick goes to OnHeroAssignationSelected.
		window.Purpose = "HeroAssignation";
		Gui.GuiService.ShowWindow(window, false);
	}

	private void OnCreateFleetCb()
	{
		SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(true);
		window.ValidDelegate = new SystemSelectionModalWindow.ValidationDelegate(this.OnHeroAssignationValidate);
		window.SelectDelegate = new SystemSelectionModalWindow.SelectionDelegate(this.OnFleetLocationSelected);
		// A pick here goes to OnFleetLocationSelected, which creates a fleet rather than assigning
		// the hero.
		window.Purpose = "HeroFleetCreation";
		Gui.GuiService.ShowWindow(window, false);
	}

	private void OnUnassignCb()
	{
		if (this.SelectedHero != null)
		{
			// Uses the hero's own empire index and the active player controller, unlike the other
			// orders, which go through inspectedEmpire.
			OrderUnassignHero order = new OrderUnassignHero(this.SelectedHero.Empire.Index, this.SelectedHero, false);
			Gui.GetActivePlayerController().PostOrder(order);
		}
	}

	private void OnShowAssignmentLocationCb(GameObject obj = null)
	{
		if (this.SelectedHero != null && this.SelectedHero.Role != null && this.SelectedHero.Role.Assignation != null)
		{
			// Moves the galaxy view to the position of the hero's current assignment, if there is
			// one.
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.SelectedHero.Role.Assignation.GetGalaxyPosition());
		}
	}

	private bool OnHeroAssignationValidate(IHeroAssignation assignation, out string failureDescription)
	{
		failureDescription = string.Empty;
		FailureInfo failureInfo;
		if (!assignation.CanHeroBeAssignedTo(this.SelectedHero, out failureInfo))
		{
			// Builds the localization key from the failure's name and wraps the text in a colour
			// tag closed by Gui.RevertString.
			failureDescription = "#E73C3C#" + Gui.Localize(string.Format("%Failure{0}Description", failureInfo.ToString())) + Gui.RevertString;
			return false;
		}
		return true;
	}

	private void OnHeroAssignationSelected(IHeroAssignation assignation)
	{
		Game.Assert(this.SelectedHero != null);
		// An occupied target needs confirmation, so the target is kept in temporaryAssignation
		// until OnConfirmAssign. A free target is assigned at once.
		if (assignation.AssignedHero != null)
		{
			this.temporaryAssignation = assignation;
			Gui.GuiService.ShowMessage(Gui.Localize("%AcademyScreenHeroReplacementConfirmationDescription", new object[]
			{
				Gui.Localize(assignation.AssignedHero.LocalizedName)
			}), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmAssign), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
			return;
		}
		OrderAssignHero order = new OrderAssignHero(this.inspectedEmpire.Index, this.SelectedHero, assignation, false);
		this.inspectedEmpire.PlayerControllers.Client.PostOrder(order);
	}

	private void OnConfirmAssign(object sender, MessageBoxResultEventArgs e)
	{
		// Only Ok posts the assignment. The stored target is cleared whatever the result.
		if (e.Result == MessageBoxResult.Ok)
		{
			OrderAssignHero order = new OrderAssignHero(this.inspectedEmpire.Index, this.SelectedHero, this.temporaryAssignation, false);
			this.inspectedEmpire.PlayerControllers.Client.PostOrder(order);
		}
		this.temporaryAssignation = null;
	}

	/// <summary>
	/// The fleet picker's validity check hands back the raw FailureInfo instead of a formatted
	/// string.
	/// </summary>
	private bool OnHeroAssignationValidityCheck(IHeroAssignation assignation, out FailureInfo failureInfo)
	{
		Game.Assert(this.SelectedHero != null);
		return assignation.CanHeroBeAssignedTo(this.SelectedHero, out failureInfo);
	}

	private void OnFleetLocationSelected(ColonizedStarSystem colonizedStarSystem)
	{
		Game.Assert(this.SelectedHero != null);
		// Creates the fleet at the chosen system's node position, led by the selected hero.
		OrderCreateFleetFromHero order = new OrderCreateFleetFromHero(this.inspectedEmpire.Index, colonizedStarSystem.NodePosition, this.SelectedHero);
		this.inspectedEmpire.PlayerControllers.Client.PostOrder(order);
	}

	private void OnHeroesBackgroundCb(GameObject obj = null)
	{
		// In god mode, clicking the background recruits the first available academy hero.
		if (GodGalaxyCursor.IsGuiInGodMode() && this.Academy.AvailableHeroes.Count > 0 && this.Academy.AvailableHeroes[0] != null)
		{
			PlayerController playerController = Gui.GetActivePlayerController();
			OrderRecruitHero order = new OrderRecruitHero(playerController.Empire.Index, this.Academy.AvailableHeroes[0]);
			playerController.PostOrder(order);
		}
	}

	private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
	{
		// Keeps Academy in step with the game lifecycle; other change actions leave it as it is.
		switch (eventArgs.Action)
		{
		case GameChangeAction.GameLaunched:
			this.Academy = ((Game)eventArgs.Game).Academy;
			break;
		case GameChangeAction.GameUnloaded:
		case GameChangeAction.GameNotSet:
			this.Academy = null;
			break;
		}
	}

	private void OnMouseWheel(GameObject sender)
	{
		if (sender != null)
		{
			AgeControlWheelArea component = sender.GetComponent<AgeControlWheelArea>();
			if (component != null)
			{
				// A positive increment moves to the previous card, and zero or negative moves to
				// the next. Each respects its arrow's enabled state.
				if (component.Increment > 0f)
				{
					if (this.HeroNavigationLeftButton.Enable)
					{
						this.SelectNextCard(-1);
					}
				}
				else if (this.HeroNavigationRightButton.Enable)
				{
					this.SelectNextCard(1);
				}
			}
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Turn start and finished-and-locked states dirty the screen so Refresh re-reads client
		// readiness for the button group.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}
}
