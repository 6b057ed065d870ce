/*
 * Runs the in-game chat panel in two modes: a discreet mode, where only recent lines show and fade
 * out with age, and an expanded mode, where the lines, backgrounds, tabs and text field are all
 * shown for typing. SetDiscreet switches between the two, and SetFocus, input handling, focus loss
 * and validation call it. UpdateLinesVisibility runs every frame and applies the line-age rules.
 * Lines are filtered by the selected tab; a line that arrives for another tab lights that tab's
 * marker and, in discreet mode, briefly shows a notification button. OnGameCreated and
 * OnGameReleasing must bracket a game, because they add and remove the alliance event handler.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class InGameChatPanel : ChatPanel
{
	public float LineInitialDuration = 20f;

	public float LineFadeOutDuration = 5f;

	public float LineShowHideDuration = 0.2f;

	public float NotificationShowDuration = 5f;

	public GuiPanel LinesBlur;

	public GuiPanel LinesBackground;

	public GuiPanel TextFieldBlur;

	public GuiPanel TextFieldBackground;

	public AgeTransform ChatTabScrollView;

	public AgeTransform ChatLinesScrollViewContainer;

	public GuiRadioGroup TabsRadioGroup;

	public ChatTab[] ChatTabs;

	public AgeControlButton NotificationButton;

	private int currentTab;

	private bool discreet;

	private bool isGameCreated;

	private float maximumBackgroundHeight;

	private IAllianceRepositoryService allianceService;

	private UnityEngine.Coroutine hideNewMessageNotificationCoroutine;

	/// <summary>
	/// Puts the panel into discreet mode and then disables the scroll views and text field
	/// directly, because SetDiscreet returns early when the mode is unchanged or the panel is not
	/// shown. It binds each tab and subscribes to alliance changes, which OnGameReleasing undoes.
	/// </summary>
	public void OnGameCreated()
	{
		this.isGameCreated = true;
		this.SetDiscreet(true);
		this.ChatTabScrollView.Enable = false;
		this.ChatLinesScrollViewContainer.Enable = false;
		this.ChatTextField.AgeTransform.Enable = false;
		for (int i = 0; i < this.ChatTabs.Length; i++)
		{
			this.ChatTabs[i].Bind(this, this.lobbySlotProvider);
		}
		this.allianceService = Services.GetService<IAllianceRepositoryService>();
		if (this.allianceService != null)
		{
			this.allianceService.OnAllianceCollectionChange += this.AllianceService_OnAllianceCollectionChange;
		}
		this.NotificationButton.AgeTransform.Visible = false;
		if (this.hideNewMessageNotificationCoroutine != null)
		{
			base.StopCoroutine(this.hideNewMessageNotificationCoroutine);
			this.hideNewMessageNotificationCoroutine = null;
		}
	}

	public void OnGameReleasing()
	{
		this.isGameCreated = false;
		this.ClearLines();
		if (this.allianceService != null)
		{
			this.allianceService.OnAllianceCollectionChange -= this.AllianceService_OnAllianceCollectionChange;
			this.allianceService = null;
		}
	}

	/// <summary>
	/// Input reaches the panel only while it is both visible and enabled.
	/// </summary>
	public override bool CanHandleInput()
	{
		return base.AgeTransform.Visible && base.AgeTransform.Enable;
	}

	public override bool HandleInput(StaticString inputAction)
	{
		// In discreet mode only StartChatting is acted on. RightClick or Exit is swallowed only
		// while the text field holds focus, and every other action returns false without reaching
		// the base handler.
		if (this.discreet)
		{
			if (inputAction == InputAction.StartChatting)
			{
				this.SetFocus();
				return true;
			}
			if ((inputAction == InputAction.RightClick || inputAction == InputAction.Exit) && AgeManager.Instance.FocusedControl == this.ChatTextField)
			{
				return true;
			}
		}
		else
		{
			// When the panel is expanded, pressing StartChatting with an empty field collapses it,
			// while a non-empty field lets the action fall through to the base handler.
			if (inputAction == InputAction.StartChatting && this.ChatTextField.Label.Text == string.Empty)
			{
				this.SetDiscreet(true);
				return true;
			}
			if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
			{
				this.SetDiscreet(true);
				return true;
			}
			return base.HandleInput(inputAction);
		}
		return false;
	}

	public void SetFocus()
	{
		// Acts only when the text field is not already focused, so repeated calls are harmless.
		// OnChatLinesScrollViewCb clears focus first to force it through.
		if (AgeManager.Instance.FocusedControl != this.ChatTextField)
		{
			this.ChatTextField.OnValidateObject = null;
			UnityCoroutine.StartCoroutine(this, this.ActivateChatAtNextFrame(), new EventHandler<CoroutineExceptionEventArgs>(Gui.CoroutineExceptionCb));
			AgeManager.Instance.FocusedControl = this.ChatTextField;
			this.SetDiscreet(false);
		}
	}

	/// <summary>
	/// Changing the mode marks every existing line ForceOld, so after any toggle those lines count
	/// as old. In discreet mode they are then hidden, and only messages that arrive later fade in
	/// and out. When the panel isn't shown, only the scroll view, tabs and line flags change, and
	/// the backgrounds and text field are left alone.
	/// </summary>
	public void SetDiscreet(bool discreet)
	{
		if (this.discreet == discreet)
		{
			return;
		}
		this.discreet = discreet;
		this.ChatLinesScrollView.AgeTransform.CoversMouse = !this.discreet;
		this.ChatLinesScrollView.AgeTransform.GrabsWheel = !this.discreet;
		this.ChatLinesScrollView.AgeTransform.Enable = !this.discreet;
		this.ChatLinesScrollView.VerticalScrollBar.AgeTransform.Visible = !this.discreet;
		for (int i = 0; i < this.ChatTabs.Length; i++)
		{
			this.ChatTabs[i].ShowOrHide(!this.discreet, false);
			// An alliance tab that can't be shown is unticked, and the first tab is selected in
			// its place.
			if (this.ChatTabs[i].GetType() == typeof(ChatTabAlliance) && !this.ChatTabs[i].CanShowTab)
			{
				this.ChatTabs[i].TabToggle.State = false;
				this.OnTabSelectedCb(0);
			}
		}
		for (int j = 0; j < this.chatLines.Count; j++)
		{
			this.chatLines[j].ForceOld = true;
		}
		if (!base.Shown)
		{
			return;
		}
		this.UpdateLinesVisibility();
		this.RefreshNow();
		this.LinesBlur.ShowOrHide(!this.discreet, false);
		this.LinesBackground.ShowOrHide(!this.discreet, false);
		this.TextFieldBlur.ShowOrHide(!this.discreet, false);
		this.TextFieldBackground.ShowOrHide(!this.discreet, false);
		this.ChatTextField.Label.Visible = !this.discreet;
		this.ChatTextField.Cursor.Visible = !this.discreet;
		this.ChatTabScrollView.Enable = !this.discreet;
		this.ChatLinesScrollViewContainer.Enable = !this.discreet;
		this.ChatTextField.AgeTransform.Enable = !this.discreet;
		// Expanding scrolls to the newest line and cancels a pending notification. Collapsing
		// releases the keyboard focus held by the text field.
		if (!this.discreet)
		{
			this.ChatLinesScrollView.ResetDown();
			if (this.hideNewMessageNotificationCoroutine != null)
			{
				base.StopCoroutine(this.hideNewMessageNotificationCoroutine);
				this.hideNewMessageNotificationCoroutine = null;
			}
			this.NotificationButton.AgeTransform.Visible = false;
		}
		else if (AgeManager.Instance.FocusedControl == this.ChatTextField)
		{
			AgeManager.Instance.FocusedControl = null;
		}
	}

	public override void Load()
	{
		base.Load();
		this.TabsRadioGroup.Load();
		// Records the background height as laid out at load time; OnApplyHighDefinition scales it
		// later.
		this.maximumBackgroundHeight = this.LinesBackground.AgeTransform.Height;
		this.defaultContent = Gui.Localize("%PressEnterToStartChattingTitle");
	}

	/// <summary>
	/// Unticks every tab before ticking the chosen one, so exactly one stays selected, and clears
	/// that tab's new-message marker. An index outside ChatTabs throws.
	/// </summary>
	public void OnTabSelectedCb(int index)
	{
		for (int i = 0; i < this.ChatTabs.Length; i++)
		{
			if (this.ChatTabs[i].TabToggle.State)
			{
				this.ChatTabs[i].TabToggle.State = false;
			}
		}
		this.currentTab = index;
		this.ChatTabs[index].TabToggle.State = true;
		this.ChatTabs[index].ToggleImageNotificationVisibility(false);
		this.UpdateLinesVisibility();
	}

	public void OnNotificationCb()
	{
		this.SetFocus();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The radio group is reset to its first entry, but the tabs are re-ticked from currentTab.
		// Old lines are hidden instantly so that reopening the panel doesn't flash earlier
		// messages.
		this.TabsRadioGroup.CurrentSelection = 0;
		this.OnTabSelectedCb(this.currentTab);
		for (int i = 0; i < this.chatLines.Count; i++)
		{
			if (this.IsChatLineOld(this.chatLines[i]))
			{
				this.chatLines[i].Hide(true);
			}
		}
		this.ChatTextField.AgeTransform.Enable = !this.discreet;
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		this.UpdateLinesVisibility();
	}

	protected override void AddLine(ChatMessage message)
	{
		// When more than 50 lines are held, the oldest is removed before a new one is added.
		if (this.chatLines.Count > 50)
		{
			base.RemoveOldestChatLine();
		}
		ChatLine chatLine;
		// Reuses a pooled line from the end of the pool, which avoids shifting the list, and
		// instantiates a new one only when the pool is empty.
		if (this.chatLinesPool.Count > 0)
		{
			chatLine = this.chatLinesPool[this.chatLinesPool.Count - 1];
			this.chatLinesPool.RemoveAt(this.chatLinesPool.Count - 1);
		}
		else
		{
			chatLine = this.ChatLinesTable.InstantiateChild<ChatLine>(this.ChatLinePrefab, "ChatLine");
		}
		this.chatLines.Add(chatLine);
		// Sibling indices are rewritten to match list order so the table lays lines out oldest
		// first.
		for (int i = 0; i < this.chatLines.Count; i++)
		{
			this.chatLines[i].transform.SetSiblingIndex(i);
		}
		chatLine.AgeTransform.ComputeExtents(0f, 0f);
		chatLine.MessageLabel.AgeTransform.ComputeExtents(0f, 0f);
		chatLine.Bind(message, this.lobbySlotProvider);
		this.chatLines[this.chatLines.Count - 1].AlphaModifierItem.Duration = this.LineShowHideDuration;
		if (this.CanShowLineFromTab(chatLine, this.ChatTabs[this.currentTab]))
		{
			chatLine.Show();
			this.ChatLinesTable.Sort();
			// Visible lines play the sound unless the message is flagged as a system message.
			if ((message.Option & ChatMessageOption.TypeSystem) != ChatMessageOption.TypeSystem)
			{
				Gui.PlaySound(3638926890u);
			}
		}
		else
		{
			chatLine.Hide(true);
			// Only the first other tab whose filters match the message gets its marker lit.
			for (int j = 0; j < this.ChatTabs.Length; j++)
			{
				if (j != this.currentTab && (chatLine.ChatMessage.Option & this.ChatTabs[j].MessageFilters) != ChatMessageOption.None)
				{
					this.ChatTabs[j].ToggleImageNotificationVisibility(true);
					break;
				}
			}
			// The notification button and its sound fire only in discreet mode, and only when no
			// hide timer is already running. So a burst of messages restarts neither, and a hidden
			// line in expanded mode makes no sound.
			if (this.discreet && this.hideNewMessageNotificationCoroutine == null)
			{
				this.NotificationButton.AgeTransform.Visible = true;
				this.NotificationButton.AgeTransform.StartAllModifiers(true, false);
				this.hideNewMessageNotificationCoroutine = base.StartCoroutine(this.HideNewMessageNotification());
				Gui.PlaySound(3638926890u);
			}
		}
	}

	protected override void OnTextFieldValidateCb(GameObject obj = null)
	{
		// Input is trimmed, so whitespace-only text counts as empty and just collapses the panel.
		// The /clear command matches in any letter case, is recorded in history and clears the
		// lines without posting anything.
		string inputText = this.ChatTextField.Label.Text.Trim();
		if (string.IsNullOrEmpty(inputText))
		{
			if (base.Visible)
			{
				this.SetDiscreet(true);
			}
			return;
		}
		string a = inputText.ToLower();
		if (a == "/clear")
		{
			base.RecordCommandInHistory(inputText);
			this.ClearLines();
			this.ChatTextField.ReplaceInputText(string.Empty);
		}
		else
		{
			ChatMessage message = base.SetMessageOptionFromTab(inputText, this.ChatTabs[this.currentTab]);
			this.ChatClientService.Target.PostMessage(message);
			this.ChatTextField.ReplaceInputText(string.Empty);
		}
	}

	protected override void OnTextFieldLoseFocusCb(GameObject obj = null)
	{
		// Focus loss collapses the panel only when the cursor is away from both the panel and its
		// scroll bar, so clicking inside them keeps the chat open.
		if (!this.IsHoveringThePanel())
		{
			this.SetDiscreet(true);
			this.HideAllLines();
		}
	}

	protected override void ChatClientService_OnChatMessageReceived(object sender, ChatMessageReceivedEventArgs e)
	{
		// System messages are dropped until OnGameCreated has run.
		if (!this.isGameCreated && (e.Message.Option & ChatMessageOption.TypeSystem) == ChatMessageOption.TypeSystem)
		{
			return;
		}
		base.ChatClientService_OnChatMessageReceived(sender, e);
	}

	/// <summary>
	/// Called every frame from SpecificUpdate. Lines outside the current tab are hidden first,
	/// whatever the mode. In expanded mode, matching hidden lines are shown.
	/// </summary>
	private void UpdateLinesVisibility()
	{
		for (int i = 0; i < this.chatLines.Count; i++)
		{
			ChatLine chatLine = this.chatLines[i];
			if (chatLine.Shown && !this.CanShowLineFromTab(chatLine, this.ChatTabs[this.currentTab]))
			{
				chatLine.Hide(true);
			}
			else if (!this.discreet && !chatLine.Shown && this.CanShowLineFromTab(chatLine, this.ChatTabs[this.currentTab]))
			{
				chatLine.Show();
			}
			else if (this.discreet && chatLine.Shown)
			{
				if (this.IsChatLineOld(chatLine))
				{
					this.HideOldChatLine(chatLine);
				}
				else if (this.IsChatLineAging(chatLine))
				{
					this.HideAgingChatLine(chatLine);
				}
			}
			else if (!this.discreet && !chatLine.Shown)
			{
				if (this.IsChatLineOld(chatLine))
				{
					this.ShowOldChatLine(chatLine);
				}
				else if (this.IsChatLineAging(chatLine))
				{
					this.ShowAgingChatLine(chatLine);
				}
			}
		}
	}

	private void HideAllLines()
	{
		for (int i = 0; i < this.chatLines.Count; i++)
		{
			this.chatLines[i].Hide(true);
		}
	}

	/// <summary>
	/// With the defaults of 20 and 5, a line is new below 20 s, aging between 20 and 25 s, and old
	/// above 25 s or once ForceOld is set. A line exactly 20 or 25 s old falls in no phase and is
	/// left as it is.
	/// </summary>
	private bool IsChatLineOld(ChatLine chatLine)
	{
		return chatLine.ForceOld || chatLine.TimeSinceCreation > this.LineInitialDuration + this.LineFadeOutDuration;
	}

	private bool IsChatLineNew(ChatLine chatLine)
	{
		return !chatLine.ForceOld && chatLine.TimeSinceCreation < this.LineInitialDuration;
	}

	private bool IsChatLineAging(ChatLine chatLine)
	{
		return !chatLine.ForceOld && chatLine.TimeSinceCreation > this.LineInitialDuration && chatLine.TimeSinceCreation < this.LineInitialDuration + this.LineFadeOutDuration;
	}

	/// <summary>
	/// Measures from the top of the top-most line down to the table's height, then adds the table's
	/// vertical margin and the viewport's top and bottom margins. It returns 0 when there is no
	/// such line.
	/// </summary>
	private float GetDicreetHeight()
	{
		ChatLine topMostLine = this.GetTopMostLine();
		if (topMostLine != null)
		{
			return this.ChatLinesTable.Height - topMostLine.AgeTransform.Y + this.ChatLinesTable.VerticalMargin + this.ChatLinesScrollView.Viewport.PixelMarginTop + this.ChatLinesScrollView.Viewport.PixelMarginBottom;
		}
		return 0f;
	}

	/// <summary>
	/// In expanded mode this is the first line in the list, the oldest. In discreet mode it is the
	/// first line still new, and null when every line is aging or old.
	/// </summary>
	private ChatLine GetTopMostLine()
	{
		if (!this.discreet && this.chatLines.Count > 0)
		{
			return this.chatLines[0];
		}
		if (this.discreet)
		{
			for (int i = 0; i < this.chatLines.Count; i++)
			{
				if (this.IsChatLineNew(this.chatLines[i]))
				{
					return this.chatLines[i];
				}
			}
		}
		return null;
	}

	private void ShowOldChatLine(ChatLine chatLine)
	{
		chatLine.AlphaModifierItem.Duration = this.LineShowHideDuration;
		if (this.CanShowLineFromTab(chatLine, this.ChatTabs[this.currentTab]))
		{
			chatLine.Show();
		}
	}

	private void HideOldChatLine(ChatLine chatLine)
	{
		chatLine.AlphaModifierItem.Duration = this.LineShowHideDuration;
		chatLine.Hide();
	}

	private void ShowAgingChatLine(ChatLine chatLine)
	{
		chatLine.AlphaModifierItem.Duration = this.LineShowHideDuration;
		if (this.CanShowLineFromTab(chatLine, this.ChatTabs[this.currentTab]))
		{
			chatLine.Show();
			// Starts the show modifier at the line's current opacity instead of from zero. For
			// example, alpha 0.5 with a duration of 0.2 s gives a CurrentTime of 0.1 s.
			chatLine.AlphaModifierItem.CurrentTime = chatLine.AgeTransform.Alpha * this.LineShowHideDuration;
		}
	}

	private void HideAgingChatLine(ChatLine chatLine)
	{
		chatLine.AlphaModifierItem.Duration = this.LineFadeOutDuration;
		chatLine.Hide();
		chatLine.AlphaModifierItem.CurrentTime = this.LineFadeOutDuration - (chatLine.TimeSinceCreation - this.LineInitialDuration);
	}

	private void OnApplyHighDefinition(float scale)
	{
		this.maximumBackgroundHeight *= scale;
	}

	private void OnChatLinesScrollViewCb()
	{
		if (!this.discreet)
		{
			AgeManager.Instance.FocusedControl = null;
			this.SetFocus();
		}
	}

	private void AllianceService_OnAllianceCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Reacts only to removals that leave the player's empire without an alliance. If the
		// alliance tab is selected and isn't the first, the previous tab is selected; otherwise
		// the current tab is re-selected. The alliance tab is then unticked and hidden.
		if (e != null && e.Action == CollectionChangeAction.Remove && this.allianceService != null && this.allianceService.FindAllianceOf(Gui.PlayerEmpire) == null)
		{
			for (int i = 0; i < this.ChatTabs.Length; i++)
			{
				if (this.ChatTabs[i].GetType() == typeof(ChatTabAlliance))
				{
					if (i == this.currentTab && i > 0)
					{
						this.OnTabSelectedCb(i - 1);
					}
					else
					{
						this.OnTabSelectedCb(this.currentTab);
					}
					this.ChatTabs[i].TabToggle.State = false;
					this.ChatTabs[i].Hide();
					break;
				}
			}
		}
	}

	private bool IsHoveringThePanel()
	{
		// For both the panel and the scroll bar, the cursor counts as over the element if it lies
		// inside the element's screen rectangle, or if the hovered transform is the element or one
		// of its descendants.
		bool isOverPanel = base.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.AgeCursor.ScreenPoint);
		if (AgeManager.Instance.OverrolledTransform == base.AgeTransform)
		{
			isOverPanel = true;
		}
		else if (AgeManager.Instance.OverrolledTransform != null && AgeManager.Instance.OverrolledTransform.IsChildOf(base.AgeTransform))
		{
			isOverPanel = true;
		}
		bool isOverScrollBar = this.ChatLinesScrollView.VerticalScrollBar.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.AgeCursor.ScreenPoint);
		if (AgeManager.Instance.OverrolledTransform == this.ChatLinesScrollView.VerticalScrollBar.AgeTransform)
		{
			isOverScrollBar = true;
		}
		else if (AgeManager.Instance.OverrolledTransform != null && AgeManager.Instance.OverrolledTransform.IsChildOf(this.ChatLinesScrollView.VerticalScrollBar.AgeTransform))
		{
			isOverScrollBar = true;
		}
		return isOverPanel || isOverScrollBar;
	}

	private IEnumerator HideNewMessageNotification()
	{
		// After NotificationShowDuration seconds, runs the button's modifiers in reverse. It then
		// clears the handle so that the next hidden message can show the notification again.
		yield return new WaitForSeconds(this.NotificationShowDuration);
		this.NotificationButton.AgeTransform.StartAllModifiers(false, false);
		this.hideNewMessageNotificationCoroutine = null;
		yield break;
	}
}
