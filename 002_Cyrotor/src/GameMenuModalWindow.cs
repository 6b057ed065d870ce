/*
 * Runs the in-game menu modal: it staggers the title, circle and menu-item animations, hosts a
 * read-only game settings panel and an editable timer settings panel, and enables the save, load,
 * quit and exit buttons with tooltips that give the reason when one is blocked. OnGameCreated
 * takes the end-turn service weak reference and the session, and OnGameReleasing drops them. While
 * the menu is shown, saving-status changes mark it dirty, and client-state changes refresh the
 * buttons directly. Quit and exit ask for confirmation through a message box, and their
 * confirmation handlers check the conditions again before they disconnect or quit the application.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

public class GameMenuModalWindow : GuiModalWindow
{
	public AgeTransform Title;

	public AgeTransform Circle;

	public AgeTransform ButtonsCircularTable;

	public GameMenuItem[] GameMenuItems;

	public AgeControlToggle ShowGameSettingsPanelToggle;

	public InGameSettingsPanel GameSettingsPanel;

	public AgeControlToggle ShowTimerSettingsPanelToggle;

	public AgePrimitiveLabel ShowTimerSettingsLabel;

	public AgeTooltip ShowTimerSettingsTooltip;

	public InGameTimerSettingsPanel TimerSettingsPanel;

	public GameVersionInfoItem GameVersionInfoItem;

	public AgeTransform SaveGameButton;

	public AgeTransform LoadGameButton;

	public AgeTransform QuitGameButton;

	public AgeTransform ExitToDesktopButton;

	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

	private Session session;

	public Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return privateEndTurnService;
		}
		set
		{
			// The handler is detached only when the old reference still has a live target; if the
			// target is gone, nothing is removed.
			if (privateEndTurnService != null && privateEndTurnService.Target != null)
			{
				privateEndTurnService.Target.GameClientStateChange -= IEndTurnService_GameClientStateChange;
			}
			privateEndTurnService = value;
			if (privateEndTurnService != null && privateEndTurnService.Target != null)
			{
				privateEndTurnService.Target.GameClientStateChange += IEndTurnService_GameClientStateChange;
			}
		}
	}
    
	protected override IEnumerator Load()
	{
		yield return base.Load();
		GameSettingsPanel.VisibilityLevel = NewGameScreenGuiElement.Category.NewGameEntry.InGameVisibility.ReadOnly;
		GameSettingsPanel.Load();
		TimerSettingsPanel.VisibilityLevel = NewGameScreenGuiElement.Category.NewGameEntry.InGameVisibility.Editable;
		TimerSettingsPanel.Load();
		// Staggers the show animation. Example: modal duration 0.2, circle duration 1.0 and 4
		// items give title delay 0.2, circle delay 0.1 and spread 0.25. The items start at 0.225,
		// 0.475, 0.725 and 0.975, with reverse delays 0.775, 0.525, 0.275 and 0.025, so the items
		// hide in the opposite order.
		float totalCircleDuration = Circle.AgeFirstModifierSet.ModifierItems[0].Duration;
		float modalDelay = base.AgeTransform.AgeFirstModifierSet.ModifierItems[0].Duration;
		Title.AgeFirstModifierSet.ModifierItems[0].StartDelay = modalDelay;
		Circle.AgeFirstModifierSet.ModifierItems[0].StartDelay = modalDelay * 0.5f;
		// An empty GameMenuItems array gives a float division by zero here, but the loop then does
		// not run.
		float delaySpread = totalCircleDuration / GameMenuItems.Length;
		float currentDelay = modalDelay * 0.5f + delaySpread * 0.5f;
		for (int i = 0; i < GameMenuItems.Length; i++)
		{
			// Items right of the circular table's centre show their label on the right; items at
			// or left of the centre show it on the left.
			if ((float)GameMenuItems[i].AgeTransform.X > ButtonsCircularTable.CenterX)
			{
				GameMenuItems[i].ShowRightLabel();
			}
			else
			{
				GameMenuItems[i].ShowLeftLabel();
			}
			GameMenuItems[i].AgeTransform.AgeFirstModifierSet.ModifierItems[0].StartDelay = currentDelay;
			GameMenuItems[i].AgeTransform.AgeFirstModifierSet.ModifierItems[0].ReverseStartDelay = totalCircleDuration - currentDelay;
			currentDelay += delaySpread;
		}
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// Assigning through the setter also subscribes to state changes. The session is read only
		// after the GUI game window service is available, and the as cast leaves it null when the
		// session is of another type.
		yield return Gui.WaitForServiceThenAssignWeakRef(delegate(Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
		{
			EndTurnService = serviceWeakRef;
		});
		yield return Gui.WaitForService<IGuiGameWindowService>();
		ISessionService sessionService = Services.GetService<ISessionService>();
		if (sessionService != null)
		{
			session = (sessionService.Session as Session);
		}
	}

	protected override void OnGameReleasing()
	{
		session = null;
		// Going through the setter removes the state-change handler from the service.
		EndTurnService = null;
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		Title.StartAllModifiers();
		Circle.StartAllModifiers();
		for (int i = 0; i < GameMenuItems.Length; i++)
		{
			GameMenuItems[i].AgeTransform.StartAllModifiers();
		}
		// Each panel's visibility follows its toggle, so a panel opened during an earlier show
		// stays open.
		GameSettingsPanel.ShowOrHide(ShowGameSettingsPanelToggle.State);
		TimerSettingsPanel.ShowOrHide(ShowTimerSettingsPanelToggle.State);
		if (ShowTimerSettingsLabel != null && ShowTimerSettingsTooltip != null)
		{
			// The label and tooltip keys depend on whether any timer setting can be modified. This
			// step is skipped when either widget is unassigned.
			if (TimerSettingsPanel.CanModifyAnySetting())
			{
				ShowTimerSettingsLabel.Text = "%GameMenuShowTimerSettingsEditable";
				ShowTimerSettingsTooltip.Content = "%GameMenuShowTimerSettingsDescriptionEditable";
			}
			else
			{
				ShowTimerSettingsLabel.Text = "%GameMenuShowTimerSettings";
				ShowTimerSettingsTooltip.Content = "%GameMenuShowTimerSettingsDescription";
			}
		}
		GameVersionInfoItem.Refresh();
		// Example: a version-item bottom margin of 10 and a height of 20 give the timer panel a
		// bottom margin of 10*2+20 = 40, which places it above the version item.
		TimerSettingsPanel.AgeTransform.PixelMarginBottom = (float)GameVersionInfoItem.AgeTransform.PixelMarginBottom * 2f + (float)GameVersionInfoItem.AgeTransform.Height;
		// Subscribed only while the menu is shown and removed in OnBeginHide, so saving-status
		// changes dirty only a visible menu.
		Gui.GuiGameWindowService.SavingStatusChanged += IGuiGameWindowService_SavingStatusChanged;
		Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		Gui.GuiGameWindowService.SavingStatusChanged -= IGuiGameWindowService_SavingStatusChanged;
		Title.StartAllModifiers(false);
		Circle.StartAllModifiers(false);
		for (int i = 0; i < GameMenuItems.Length; i++)
		{
			GameMenuItems[i].AgeTransform.StartAllModifiers(false);
		}
		GameSettingsPanel.Hide();
		TimerSettingsPanel.Hide();
		base.OnBeginHide(instant);
	}

	protected override void Refresh()
	{
		base.Refresh();
		RefreshButtons();
		GameSettingsPanel.RefreshNow();
		TimerSettingsPanel.RefreshNow();
	}

	private void RefreshButtons()
	{
		Cyrotor.StaticString caption;
		// The enabled state comes from the return value and the tooltip from the caption, each on
		// its own. A non-null caption is formatted as the reason onto the description.
		SaveGameButton.Enable = Gui.CanSave(out caption);
		if (caption != null)
		{
			SaveGameButton.AgeTooltip.Content = Gui.FormatFailure("%GameMenuSaveGameDescription", caption);
		}
		else
		{
			SaveGameButton.AgeTooltip.Content = Gui.Localize("%GameMenuSaveGameDescription");
		}
		Cyrotor.StaticString loadFailureReason;
		LoadGameButton.Enable = Gui.CanLoad(out loadFailureReason);
		if (loadFailureReason != null)
		{
			LoadGameButton.AgeTooltip.Content = Gui.FormatFailure("%GameMenuLoadGameDescription", loadFailureReason);
		}
		else
		{
			LoadGameButton.AgeTooltip.Content = Gui.Localize("%GameMenuLoadGameDescription");
		}
		QuitGameButton.AgeTooltip.ReleaseData();
		// Quit is blocked while saving or while the client state is not ready, and both cases show
		// the GameIsSaving reason. Exit to desktop is blocked only while saving.
		if (Gui.GuiGameWindowService.IsSaving || !Gui.GuiGameWindowService.IsCurrentClientStateReady())
		{
			QuitGameButton.Enable = false;
			QuitGameButton.AgeTooltip.Content = Gui.FormatFailure("%GameMenuQuitGameDescription", FailureFlags.GameIsSaving);
		}
		else
		{
			QuitGameButton.Enable = true;
			QuitGameButton.AgeTooltip.Content = Gui.Localize("%GameMenuQuitGameDescription");
		}
		ExitToDesktopButton.AgeTooltip.ReleaseData();
		if (Gui.GuiGameWindowService.IsSaving)
		{
			ExitToDesktopButton.Enable = false;
			ExitToDesktopButton.AgeTooltip.Content = Gui.FormatFailure("%GameMenuExitToDesktopDescription", FailureFlags.GameIsSaving);
		}
		else
		{
			ExitToDesktopButton.Enable = true;
			ExitToDesktopButton.AgeTooltip.Content = Gui.Localize("%GameMenuExitToDesktopDescription");
		}
	}

	private void UpdateTimings()
	{
	}

	private void OnLoadGameCb(GameObject obj = null)
	{
		Cyrotor.StaticString caption;
		// CanLoad is checked again at click time. The shared LoadSaveModalWindow is opened in
		// LoadFromGame mode, and save opens the same window in Save mode.
		if (Gui.CanLoad(out caption))
		{
			LoadSaveModalWindow window = Gui.GuiService.GetWindow("LoadSaveModalWindow") as LoadSaveModalWindow;
			window.LoadSaveMode = LoadSaveModalWindow.LoadSaveType.LoadFromGame;
			Gui.GuiService.ShowWindow(window);
			Gui.PlaySound(3016382145u);
		}
	}

	private void OnSaveGameCb(GameObject obj = null)
	{
		Cyrotor.StaticString caption;
		if (Gui.CanSave(out caption))
		{
			LoadSaveModalWindow window = Gui.GuiService.GetWindow("LoadSaveModalWindow") as LoadSaveModalWindow;
			window.LoadSaveMode = LoadSaveModalWindow.LoadSaveType.Save;
			Gui.GuiService.ShowWindow(window);
			Gui.PlaySound(3016382145u);
		}
	}

	private void OnOptionsCb(GameObject obj = null)
	{
		OptionsModalWindow window = Gui.GuiService.GetWindow<OptionsModalWindow>();
		window.OutGameSkin = false;
		Gui.GuiService.ShowWindow(window);
		Gui.PlaySound(3016382145u);
	}

	private void OnResumeCb(GameObject obj = null)
	{
		Gui.GuiService.HideWindow(this);
	}

	private void OnQuitGameCb(GameObject obj = null)
	{
		// A hosting session with a non-zero SessionMode gets the host-specific warning text. Both
		// branches use the same confirmation handler.
		if (session != null && session.SessionMode != 0 && session.IsHosting)
		{
			Gui.GuiService.ShowMessage(Gui.Localize("%GameMenuQuitAsHostConfirmDescription"), MessageBoxType.IMPORTANT, OnQuitGameConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
		}
		else
		{
			Gui.GuiService.ShowMessage(Gui.Localize("%GameMenuQuitConfirmDescription"), MessageBoxType.IMPORTANT, OnQuitGameConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
		}
	}

	private void OnExitToDesktopCb(GameObject obj = null)
	{
		if (session != null && session.SessionMode != 0 && session.IsHosting)
		{
			Gui.GuiService.ShowMessage(Gui.Localize("%GameMenuExitToDesktopAsHostConfirmDescription"), MessageBoxType.IMPORTANT, OnExitToDesktopConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
		}
		else
		{
			Gui.GuiService.ShowMessage(Gui.Localize("%GameMenuExitToDesktopConfirmDescription"), MessageBoxType.IMPORTANT, OnExitToDesktopConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
		}
	}

	private void OnShowGameSettingsCb(GameObject obj = null)
	{
		GameSettingsPanel.ShowOrHide(ShowGameSettingsPanelToggle.State);
		Gui.PlaySound(1096782135u);
	}

	private void OnShowTimerSettingsCb(GameObject obj = null)
	{
		TimerSettingsPanel.ShowOrHide(ShowTimerSettingsPanelToggle.State);
		Gui.PlaySound(1096782135u);
	}

	private void OnQuitGameConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			// The check is repeated because state can change while the message box is open; in
			// that case the confirmation is silently ignored. The session is fetched fresh from
			// the service rather than taken from the cached field.
			if (Gui.GuiGameWindowService.IsSaving || !Gui.GuiGameWindowService.IsCurrentClientStateReady())
			{
				return;
			}
			Gui.GuiService.HideWindow(this);
			Gui.GuiService.ShowWindow<BlackCurtainWindow>();
			ISessionService sessionService = Services.GetService<ISessionService>();
			GameClient gameClient = (GameClient)(object)((Session)(object)sessionService.Session).GameClient;
			gameClient.Disconnect(GameDisconnectionReason.ClientLeft);
		}
	}

	private void OnExitToDesktopConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			// Checks only the saving state, the same condition RefreshButtons uses for this
			// button.
			if (Gui.GuiGameWindowService.IsSaving)
			{
				return;
			}
			Cyrotor.Diagnostics.Log("ExitToDesktop");
			Debug.Log("ExitToDesktop");
			Cyrotor.Unity.Framework.Application.Quit();
		}
	}

	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// The buttons refresh on every client-state change. Entering the main turn also hides the
		// timer panel's notice that changes take effect next turn.
		RefreshButtons();
		if (e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			TimerSettingsPanel.ChangesTakeEffectAtNextTurn.Visible = false;
		}
	}

	private void IGuiGameWindowService_SavingStatusChanged(object sender, EventArgs e)
	{
		// Only marks the menu dirty; the buttons pick up the new saving state on the next Refresh.
		Dirty = true;
	}
}
