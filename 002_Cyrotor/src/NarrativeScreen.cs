/*
 * Drives the quest journal screen: it lists an inspected empire's quests as cards in a
 * horizontally scrolling table, shows the selected quest in a detail panel, and manages two side
 * panels for quest reports and narrative events. Load adds the side panels and subscribes to the
 * event service, and Unload undoes both. Selecting an empire through OnPlayerEmpireChanged
 * attaches its quest journal, whose change events, like quest update events and UI callbacks, only
 * set Dirty. Refresh then rebuilds the filtered card list before showing the selection, because
 * rebuilding may replace SelectedQuest. SpecificUpdate fades cards near the scroll edges every
 * frame.
 */
#pragma warning disable CS1591

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;


/// <summary>
/// Implements IGameplayLockedScreen through IsAccessible and InaccessibilityFailureInfo, so the
/// screen can be refused when the journal has no visible quests.
/// </summary>
public class NarrativeScreen : GuiScreen, IGameplayLockedScreen
{
	// Constants
	public const string MajorQuestCategory = "MajorQuest";

	// Editor settings
	public Transform QuestsReportSidePanelPrefab;
	public Transform NarrativeEventsSidePanelPrefab;
	public Transform QuestCardPrefab;
	public AgeTransform QuestSelectionTogglesTable;
	public AgeTransform QuestListTable;
	public AgeControlScrollView QuestListScrollView;
	public AgePrimitiveLineIndented QuestSelectionLineIndented;
	public GuiRadioGroup QuestFilteringRadioGroup;
	public AgeControlButton QuestSelectionLeftButton;
	public AgeControlButton QuestSelectionRightButton;
	public AgePrimitiveLabel CurrentQuestIndexText;
	public NarrativeScreenSelectedQuestPanel SelectedQuestPanel;
	public AgeTransform MinorFactionButton;
	public AgePrimitiveImage MinorFactionImage;

	// Private variables
	private Game game;
	private QuestReportSidePanel questReportSidePanel;
	private NarrativeEventsSidePanel narrativeEventsSidePanel;
	private SidePanel[] questRelatedSidePanels;
	private QuestJournal privateQuestJournal;
	/// <summary>
	/// Current tab; its integer value doubles as the radio group selection index, so enum order
	/// must match the tab order.
	/// </summary>
	private QuestStateFilter selectedFilter;
	/// <summary>
	/// Cached once in Awake so each refresh passes the same delegate instance instead of allocating
	/// a new one from the method group.
	/// </summary>
	private AgeTransform.RefreshTableItem<Quest> refreshQuestListItemDelegate;

	// Public properties
	public Quest SelectedQuest { get; private set; }
	public Empire InspectedEmpire { get; private set; }
	public enum QuestStateFilter { Ongoing, Completed, Failed, All }

	public bool IsAccessible
	{
		get
		{
			// False both when no empire is bound (journal null) and when the bound journal reports
			// no visible quests.
			return (QuestJournal != null) && QuestJournal.HasVisibleQuests();
		}
	}

	public FailureInfo InaccessibilityFailureInfo
	{
		get
		{
			return new FailureInfo(FailureFlags.NoQuestReceived);
		}
	}

	private Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> EventService { get; set; }

	private QuestJournal QuestJournal
	{
		get { return privateQuestJournal; }
		// Moves the ActiveQuestChange and JournalChange subscriptions from the old journal to the
		// new one, so only the current journal can mark the screen dirty; assigning null just
		// detaches.
		set
		{
			if (privateQuestJournal != null)
			{
				privateQuestJournal.ActiveQuestChange -= QuestJournal_ActiveQuestChanged;
				privateQuestJournal.JournalChange -= QuestJournal_Changed;
			}

			privateQuestJournal = value;

			if (privateQuestJournal != null)
			{
				privateQuestJournal.ActiveQuestChange += QuestJournal_ActiveQuestChanged;
				privateQuestJournal.JournalChange += QuestJournal_Changed;
			}
		}
	}


	/// <summary>
	/// Only stores the quest and resets the tab to Ongoing; the next Refresh uses them, and if the
	/// quest is not among the ongoing cards ShowFilteredQuests replaces it with the first card's
	/// quest.
	/// </summary>
	public void PreselectQuest(Quest quest)
	{
		SelectedQuest = quest;
		selectedFilter = QuestStateFilter.Ongoing;
	}


	#region Monobehaviour

	protected override void Awake()
	{
		base.Awake();
		refreshQuestListItemDelegate = RefreshQuestListItem;
	}

	#endregion

	#region Lifecycle Management

	protected override IEnumerator Load()
	{
		yield return base.Load();

		selectedFilter = QuestStateFilter.Ongoing;

		// Add the narrative screen relating side panels
		questReportSidePanel = this.sidePanelsWindow.AddSidePanel<QuestReportSidePanel>(QuestsReportSidePanelPrefab);
		narrativeEventsSidePanel = this.sidePanelsWindow.AddSidePanel<NarrativeEventsSidePanel>(NarrativeEventsSidePanelPrefab);
		questRelatedSidePanels = new SidePanel[] { questReportSidePanel, narrativeEventsSidePanel };

		// Event services
		EventService = Services.GetServiceWeakRef<Cyrotor.Unity.Event.IEventService>();
		// The subscription is made only if the service is alive at load time; otherwise the
		// narrative events panel is never marked dirty by quest updates.
		if (EventService.Target != null)
		{
			EventService.Target.EventRaised += EventService_EventRaised;
		}

		// Tabs (filters)
		QuestFilteringRadioGroup.Load();
		// Selects the Ongoing tab so the radio group agrees with selectedFilter set above.
		QuestFilteringRadioGroup.CurrentSelection = (int)QuestStateFilter.Ongoing;

		// Selected quest panel
		SelectedQuestPanel.Objective.ShowLocationClicked += OnShowQuestLocation;
	}

	protected override void Unload()
	{
		// Selected quest panel
		SelectedQuestPanel.Objective.ShowLocationClicked -= OnShowQuestLocation;

		// Remove the narrative screen relating side panels
		this.sidePanelsWindow.RemoveSidePanel(questReportSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(narrativeEventsSidePanel);

		// Detach from services
		if (EventService.Target != null)
		{
			EventService.Target.EventRaised -= EventService_EventRaised;
			// Cleared only inside this branch, after unsubscribing from the still-live target.
			EventService = null;
		}

		base.Unload();
	}

	#endregion

	#region Binding/Unbinding

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();

		Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		game = gameService.Game as Game;
	}

	protected override void OnGameReleasing()
	{
		game = null;
		SelectedQuest = null;
		// Sets QuestJournal to null, which also detaches the journal event handlers.
		UnbindInspectedEmpire();
		InspectedEmpire = null;

		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		sidePanelsWindow.ShowSidePanels(questRelatedSidePanels);
		sidePanelsWindow.ShowTransition();

		// Forces a Refresh on show, so the list is rebuilt from the journal's current contents.
		Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		sidePanelsWindow.HideSidePanels(questRelatedSidePanels);

		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		SelectedQuestPanel.Hide();

		base.OnEndHide();
	}

	#endregion

	#region Other Methods

	protected override void Refresh()
	{
		base.Refresh();

		// Must run before ShowSelectedQuest: it can clear SelectedQuest or fall back to the first
		// card.
		ShowFilteredQuests(selectedFilter);
		ShowSelectedQuest(SelectedQuest);
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();

		// Update the alpha of quest cards, so that cards on the edge fade in/out nicely when scrolling
		UpdateCardsAlpha();
	}

	#endregion

	#region Interface
	
	/// <summary>
	/// Cards overlapping a band one button-width wide at either edge of the viewport fade linearly
	/// from 1 down to 0.25. Example: button width 40, a card whose left edge is 20 px inside the
	/// left band gives 1 - 20/40 = 0.5, then Lerp(0.25, 1, 0.5) = 0.625. Cards entirely outside
	/// both bands are reset to 1.
	/// </summary>
	private void UpdateCardsAlpha()
	{
		Rect viewportGlobalPosition = QuestListScrollView.Viewport.GetGlobalPosition();
		float buttonWidth = QuestSelectionLeftButton.AgeTransform.Width;
		float fadeDistance = buttonWidth;
		float alphaMax = 1f;
		float alphaMin = 0.25f;
		foreach (QuestCard card in QuestListTable.GetChildren<QuestCard>(true))
		{
			Rect cardGlobalPosition = card.AgeTransform.GetGlobalPosition();
			float cardWidth = card.AgeTransform.Width;

			if (cardGlobalPosition.x < viewportGlobalPosition.x + buttonWidth)
			{
				float alpha = 1f - ((viewportGlobalPosition.x + buttonWidth) - cardGlobalPosition.x) / fadeDistance;
				alpha = Mathf.Clamp01(alpha);
				alpha = Mathf.Lerp(alphaMin, alphaMax, alpha);
				card.AgeTransform.Alpha = alpha;
			}
			else if (cardGlobalPosition.x + cardWidth >= viewportGlobalPosition.x + QuestListScrollView.Viewport.Width - buttonWidth)
			{
				float alpha = 1f - ((cardGlobalPosition.x + cardWidth) - (viewportGlobalPosition.x + QuestListScrollView.Viewport.Width - buttonWidth)) / fadeDistance;
				alpha = Mathf.Clamp01(alpha);
				alpha = Mathf.Lerp(alphaMin, alphaMax, alpha);
				card.AgeTransform.Alpha = alpha;
			}
			else
			{
				card.AgeTransform.Alpha = 1f;
			}
		}
	}

	/// <summary>
	/// Called by RefreshChildrenIList for each quest; binds the card with this screen's game object
	/// and sets its pin toggle on only when the quest's name matches the journal's active quest.
	/// </summary>
	private void RefreshQuestListItem(AgeTransform tableItem, Quest quest, int index)
	{
		QuestCard questCard = tableItem.GetComponent<QuestCard>();
		Gui.AssertNotNull(questCard);

		if (questCard != null)
		{
			questCard.Bind(quest, base.gameObject);
			Quest activeQuest = QuestJournal.ActiveQuest;
			if (activeQuest != null)
			{
				questCard.PinToggle.State = QuestJournal.ActiveQuest.Name.Equals(quest.Name);
			}
			else
			{
				questCard.PinToggle.State = false;
			}
		}
		else
		{
			Gui.LogError("[Narrative Screen] one item from the quest list table has no attached QuestCard script!");
		}
	}

	/// <summary>
	/// Rebuilds the card table for a tab: unbinds every existing card, reads the matching states
	/// from the journal (All concatenates in-progress, completed, then failed), drops hidden quests
	/// and narrative events, which belong to the side panel, and brings major quests forward. It
	/// then revalidates SelectedQuest by name against the new cards. With no journal the list is
	/// empty, and the default case throws for a filter outside the four enum values.
	/// </summary>
	private void ShowFilteredQuests(QuestStateFilter filter)
	{
		this.selectedFilter = filter;

		foreach (QuestCard questCard in QuestListTable.GetChildren<QuestCard>(true))
		{
			questCard.Unbind();
		}

		List<Quest> filteredQuests = new List<Quest>();
		if (this.QuestJournal != null)
		{
			switch (filter)
			{
				case QuestStateFilter.All:
					filteredQuests.AddRange(this.QuestJournal.Read(QuestState.InProgress));
					filteredQuests.AddRange(this.QuestJournal.Read(QuestState.Completed));
					filteredQuests.AddRange(this.QuestJournal.Read(QuestState.Failed));
					break;
				case QuestStateFilter.Ongoing:
					filteredQuests.AddRange(this.QuestJournal.Read(QuestState.InProgress));
					break;
				case QuestStateFilter.Completed:
					filteredQuests.AddRange(this.QuestJournal.Read(QuestState.Completed));
					break;
				case QuestStateFilter.Failed:
					filteredQuests.AddRange(this.QuestJournal.Read(QuestState.Failed));
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		// Filter out hidden quests and narrative events (Right panel)
		for (int i = 0; i < filteredQuests.Count; )
		{
			Quest quest = filteredQuests[i];

			if (quest.QuestDefinition.Hidden)
			{
				filteredQuests.RemoveAt(i);
				continue;
			}

			if (quest.QuestDefinition.Category == QuestDefinition.CategoryNarrativeEvent)
			{
				filteredQuests.RemoveAt(i);
				continue;
			}

			i++;
		}

		// Show MajorQuest at index 0
		for (int i = filteredQuests.Count - 1; i >= 0; i--)
		{
			if (filteredQuests[i].Category == MajorQuestCategory)
			{
				filteredQuests.MoveItemAtIndexToFront(i);
			}
		}

		// Makes sure there are enough card children from the prefab before they are bound.
		QuestListTable.ReserveChildren(filteredQuests.Count, QuestCardPrefab, "QuestCard");

		QuestListTable.RefreshChildrenIList(filteredQuests, refreshQuestListItemDelegate);

		// Trigger quest buttons alpha update
		UpdateCardsAlpha();

		// A selection from another tab or a removed quest has no card here, so it is dropped.
		if (this.SelectedQuest != null)
		{
			bool found = false;
			foreach (QuestCard questCard in QuestListTable.GetChildren<QuestCard>(true))
			{
				if (questCard.GuiQuest.Name.Equals(this.SelectedQuest.Name))
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				this.SelectedQuest = null;
			}
		}

		// Falls back to the first card; with an empty list SelectedQuest stays null and
		// ShowSelectedQuest hides the detail panel.
		if (this.SelectedQuest == null)
		{
			using (IEnumerator<QuestCard> it = QuestListTable.GetChildren<QuestCard>(true).GetEnumerator())
			{
				if (it.MoveNext())
				{
					this.SelectedQuest = it.Current.GuiQuest.Quest;
				}
			}
		}
	}


	/// <summary>
	/// Turns on the toggle of the card whose quest name matches SelectedQuest, turns off the rest,
	/// and writes a one-based position over the card count. Example: five cards with the match at
	/// index 2 gives "3/5". No match leaves the label empty.
	/// </summary>
	private void ToggleSelectedQuest(Quest quest)
	{
		if (quest == null)
		{
			CurrentQuestIndexText.Text = string.Empty;
			return;
		}

		int i = 0;
		int currentIndex = -1;
		foreach (QuestCard questCard in QuestListTable.GetChildren<QuestCard>(true))
		{
			AgeControlToggle ageControlToggle = questCard.GetComponent<AgeControlToggle>();
			bool isSelectedQuestCard = questCard.GuiQuest.Name.Equals(SelectedQuest.Name);
			if (ageControlToggle != null)
			{
				ageControlToggle.State = isSelectedQuestCard;
			}

			if (isSelectedQuestCard)
			{
				currentIndex = i;
			}

			i++;
		}

		// Show the index of the selected quest in the list on the right
		if (currentIndex >= 0)
		{
			System.Text.StringBuilder questIndexString = new System.Text.StringBuilder();

			questIndexString.Append(currentIndex + 1);
			questIndexString.Append("/");
			questIndexString.Append(i);
			CurrentQuestIndexText.Text = questIndexString.ToString();
		}
		else
		{
			CurrentQuestIndexText.Text = string.Empty;
		}
	}


	/// <summary>
	/// The minor faction button appears only for minor-faction quests with a valid context GUID;
	/// its image comes from the minor empire whose GUID matches.
	/// </summary>
	private void ShowSelectedQuest(Quest quest)
	{
		ToggleSelectedQuest(quest);
		if (quest != null)
		{
			SelectedQuestPanel.Bind(quest);
			SelectedQuestPanel.Show();

			// Handle show minor faction quest button
			bool showMinorFactionButton = quest.QuestDefinition.Category == QuestDefinition.CategoryMinorFaction
				&& quest.ContextGUID.IsValid;

			MinorFactionButton.Visible = showMinorFactionButton;
			if (showMinorFactionButton)
			{
				// Get the MinorEmpire
				foreach (MinorEmpire minorEmpire in game.EnumerableMinorEmpires)
				{
					if (minorEmpire.GUID == quest.ContextGUID)
					{
						GuiEmpire guiMinorEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(minorEmpire);
						MinorFactionImage.Image = guiMinorEmpire.GetImage(Gui.ImageSize.Medium);
					}
				}
			}
		}
		else
		{
			SelectedQuestPanel.Hide();
		}
	}


	/// <summary>
	/// Takes the quest journal from the empire's internal affairs agency when present, then binds
	/// both side panels to the same empire.
	/// </summary>
	private void BindInspectedEmpire()
	{
		DepartmentOfInternalAffairs internalAffairs = this.InspectedEmpire.GetAgency<DepartmentOfInternalAffairs>();
		if (internalAffairs != null)
		{
			this.QuestJournal = internalAffairs.QuestJournal;
		}

		questReportSidePanel.BindInspectedEmpire(this.InspectedEmpire);
		narrativeEventsSidePanel.BindInspectedEmpire(this.InspectedEmpire);
	}

	private void UnbindInspectedEmpire()
	{
		questReportSidePanel.UnbindInspectedEmpire();
		narrativeEventsSidePanel.UnbindInspectedEmpire();

		this.QuestJournal = null;
	}

	/// <summary>
	/// Rebinds everything to the new player empire. A null empire leaves the journal null, which
	/// makes IsAccessible false and the list empty.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (this.InspectedEmpire != null)
		{
			UnbindInspectedEmpire();
		}

		this.InspectedEmpire = playerEmpire;

		if (this.InspectedEmpire != null)
		{
			BindInspectedEmpire();
			Dirty = true;
		}
	}

	#endregion

	#region UI Callbacks

	private void OnShowQuestLocation()
	{
		Gui.GuiService.HideWindow(this, false);
	}

	/// <summary>
	/// Card click: only records the selection and marks the screen dirty; the refresh does the
	/// toggling and panel binding.
	/// </summary>
	private void OnQuestSelectedCb(object sender)
	{
		QuestCard questCard = sender as QuestCard;
		if (questCard != null)
		{
			this.SelectedQuest = questCard.GuiQuest.Quest;
			this.Dirty = true;
		}
	}


	private void OnActiveQuestSelectedCb(object sender)
	{
		QuestCard questCard = sender as QuestCard;

		if (questCard != null && this.QuestJournal != null && questCard.GuiQuest != null)
		{
			// Pinning a card that is already the active quest (same name) unpins it; pinning any
			// other card makes it the active quest.
			if (this.QuestJournal.ActiveQuest == null || !this.QuestJournal.ActiveQuest.Name.Equals(questCard.GuiQuest.Name))
			{
				this.QuestJournal.ActiveQuest = questCard.GuiQuest.Quest;
			}
			else
			{
				this.QuestJournal.ActiveQuest = null;
			}
		}
	}


	private void OnCategoryToggle(int toggleIndex)
	{
		// Tab index 0 to 3 maps to Ongoing, Completed, Failed, All in enum order.
		QuestStateFilter filter = (QuestStateFilter)toggleIndex;
		ShowFilteredQuests(filter);
		this.Dirty = true;

		IPrismGameService prism = Services.GetService<IPrismGameService>();
		if(prism != null)
		{
			// The tag is built from the enum name, e.g. "QuestTabCompleted".
			prism.Notify(PrismDataType.ScreenOpened, "QuestTab" + filter, null);
		}
	}


	/// <summary>
	/// Scrolls the list left so a whole card aligns with the viewport edge. Scroll offset is the
	/// negated VirtualArea.X. Example: card width 200, offset 450 leaves remainder 50, so the
	/// target is 400; at offset 400 the remainder is 0, so it moves a full card to 200. The target
	/// is clamped at 0.
	/// </summary>
	private void OnQuestSelectionLeftButtonCb(GameObject obj = null)
	{
		QuestCard referenceQuestCard = QuestListTable.GetComponentInChildren<QuestCard>();
		if (referenceQuestCard != null)
		{
			float unitWidth = referenceQuestCard.AgeTransform.Width;
			float newPosition = -QuestListScrollView.VirtualArea.X;

			//Amount of displacement left to have a full quest card in the viewport
			float extraPosition = newPosition % unitWidth;

			if (extraPosition != 0)
			{
				newPosition -= extraPosition;
			}
			else
			{
				newPosition -= unitWidth;
			}

			if (newPosition < 0f)
			{
				newPosition = 0f;
			}

			var ageModifierSet = QuestListScrollView.VirtualArea.GetComponent<AgeModifierSet>();
			if (ageModifierSet != null)
			{
				AgeModifierItem modifierItem;
				if (ageModifierSet.TryGetModifierItem("AgeTransform", "X", out modifierItem))
				{
					// Clicks while the X animation is still running are ignored, so moves do not
					// stack. Start and end values are divided by the current upscale factor, from
					// the current X to the negated target.
					if (!modifierItem.IsRunning)
					{
						modifierItem.SetValue(0, QuestListScrollView.VirtualArea.X / AgeUtils.CurrentUpscaleFactor());
						modifierItem.SetValue(1, -newPosition / AgeUtils.CurrentUpscaleFactor());
						modifierItem.StartAnimation();
					}
				}
				else
				{
					Gui.LogWarning("[NarrativeScreen] Missing AgeModifierSet with interpolation modifier on age transform X for the quest list left button.");
				}
			}
			else
			{
				Gui.LogWarning("[NarrativeScreen] Missing AgeModifierSet with interpolation modifier on age transform X for the quest list left button.");
			}
		}
	}


	/// <summary>
	/// Right counterpart of the left button. The target is capped at the virtual area's width, and
	/// the same X animation is used.
	/// </summary>
	private void OnQuestSelectionRightButtonCb(GameObject obj = null)
	{
		QuestCard referenceQuestCard = QuestListTable.GetComponentInChildren<QuestCard>();
		if (referenceQuestCard != null)
		{
			float unitWidth = referenceQuestCard.AgeTransform.Width;
			float newPosition = -QuestListScrollView.VirtualArea.X;

			//Amount of displacement left to have a full quest card in the viewport
			float extraPosition = newPosition % unitWidth;

			if (extraPosition != 0)
			{
				newPosition += extraPosition;
			}
			else
			{
				newPosition += unitWidth;
			}

			if (newPosition >= QuestListScrollView.VirtualArea.Width)
			{
				newPosition = QuestListScrollView.VirtualArea.Width;
			}

			var ageModifierSet = QuestListScrollView.VirtualArea.GetComponent<AgeModifierSet>();
			if (ageModifierSet != null)
			{
				AgeModifierItem modifierItem;
				if (ageModifierSet.TryGetModifierItem("AgeTransform", "X", out modifierItem))
				{
					if (!modifierItem.IsRunning)
					{
						modifierItem.SetValue(0, QuestListScrollView.VirtualArea.X / AgeUtils.CurrentUpscaleFactor());
						modifierItem.SetValue(1, -newPosition / AgeUtils.CurrentUpscaleFactor());
						modifierItem.StartAnimation();
					}
				}
				else
				{
					Gui.LogWarning("[NarrativeScreen] Missing AgeModifierSet with interpolation modifier on age transform X for the quest list right button.");
				}
			}
			else
			{
				Gui.LogWarning("[NarrativeScreen] Missing AgeModifierSet with interpolation modifier on age transform X for the quest list right button.");
			}
		}
	}

	/// <summary>
	/// Finds the minor empire named by the selected quest's context GUID and, if it has a home
	/// system, moves the galaxy view to that system's node, stopping at the first match.
	/// </summary>
	private void OnMinorFactionCb(object sender)
	{
		if (SelectedQuest != null)
		{
			// Get the MinorEmpire
			foreach (MinorEmpire minorEmpire in game.EnumerableMinorEmpires)
			{
				if (minorEmpire != null && minorEmpire.GUID == SelectedQuest.ContextGUID)
				{
					DepartmentOfTheInterior interior = minorEmpire.GetAgency<DepartmentOfTheInterior>();
					if (interior.HomeSystem != null)
					{
						Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(interior.HomeSystemNode.GalaxyPosition);
						return;
					}
				}
			}
		}
	}

	#endregion

	#region Callbacks

	/// <summary>
	/// Only EventQuestUpdated matters. A match by name with the selected quest refreshes the
	/// screen; narrative-event quests of the inspected empire's index refresh only the narrative
	/// events panel.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		EventQuestUpdated ev = e.RaisedEvent as EventQuestUpdated;
		if (ev != null)
		{
			if(this.SelectedQuest != null && this.SelectedQuest.Name.Equals(ev.Quest.Name))
			{
				this.Dirty = true;
			}

			if (InspectedEmpire != null && ev.Quest.Category == QuestDefinition.CategoryNarrativeEvent && ev.Quest.EmpireIndex == InspectedEmpire.Index)
			{
				narrativeEventsSidePanel.Dirty = true;
			}
		}
	}

	private void QuestJournal_ActiveQuestChanged(object sender, QuestJournalChangeEventArgs e)
	{
		Dirty = true;
	}

	/// <summary>
	/// A journal change can alter both the report panel and the card list, so both are marked
	/// dirty.
	/// </summary>
	private void QuestJournal_Changed(object sender, QuestJournalChangeEventArgs e)
	{
		questReportSidePanel.Dirty = true;
		Dirty = true;
	}

	#endregion
}
