/*
 * Lets the player pick a beginner, advanced or expert tutorial before a new game, or cancel to
 * turn tutorials off. Toggle callbacks only change the tracked selection and redraw, while
 * double-clicks and confirming go through Validate, which launches the beginner tutorial directly
 * or records the chosen mode through SetupTutorial, then closes the window. Each show resets the
 * selection to None and marks the window dirty, so Refresh clears the toggles and disables confirm
 * until a choice is made.
 */
using Cyrotor.Game;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using System.Collections;
using UnityEngine;

public class TutorialSelectionModalWindow : GuiModalWindow
{
	private enum SelectedTutorial
	{
		None = -1,
		Beginner,
		Advanced,
		Expert
	}

	public static readonly StaticString SettingsDefinitionName = new StaticString("TutorialMode");

	public AgeControlButton ConfirmButton;

	public AgeControlToggle BeginnerToggle;

	public AgeControlToggle AdvancedToggle;

	public AgeControlToggle ExpertToggle;

	private GameSettingDefinition tutorialSettingDefinition;

	private SelectedTutorial currentlySelectedTutorial = SelectedTutorial.None;

	public override bool HandleInput(StaticString inputAction)
	{
		// Right-click and Exit count as cancel, which sets the tutorial mode to none rather than
		// only closing; every other action is passed on by returning false.
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			OnCancelCb();
			return true;
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The TutorialMode setting definition is looked up once at load; SetupTutorial later reads
		// its lobby data name.
		IDatabase<GameSettingDefinition> database = Databases.GetDatabase<GameSettingDefinition>(false);
		Gui.AssertNotNull(database);
		if (!database.TryGetValue(SettingsDefinitionName, out tutorialSettingDefinition))
		{
			Data.LogError("Could not retrieve GameSettingDefinition '{0}'", SettingsDefinitionName);
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		currentlySelectedTutorial = SelectedTutorial.None;
		base.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Keeps the three toggles exclusive and the confirm button enabled only while a choice is
		// made.
		ConfirmButton.Enable = (currentlySelectedTutorial != SelectedTutorial.None);
		BeginnerToggle.State = (currentlySelectedTutorial == SelectedTutorial.Beginner);
		AdvancedToggle.State = (currentlySelectedTutorial == SelectedTutorial.Advanced);
		ExpertToggle.State = (currentlySelectedTutorial == SelectedTutorial.Expert);
	}

	private void Validate()
	{
		switch (currentlySelectedTutorial)
		{
		case SelectedTutorial.None:
			Gui.LogError("This button should not have been clickable.");
			break;
		case SelectedTutorial.Beginner:
			// Beginner bypasses the lobby setting and starts its tutorial at once; the other
			// levels only record the mode for the new game.
			TutorialManager.LaunchBeginnerTutorial();
			break;
		case SelectedTutorial.Advanced:
			SetupTutorial(GameSettingsConstants.TutorialAdvanced);
			break;
		case SelectedTutorial.Expert:
			SetupTutorial(GameSettingsConstants.TutorialExpert);
			break;
		}
		Gui.GuiService.HideWindow(this);
	}

	private void SetupTutorial(StaticString optionValue)
	{
		ISessionService sessionService = Services.GetService<ISessionService>();
		Gui.AssertNotNull(sessionService);
		Gui.AssertNotNull(sessionService.Session);
		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		Gui.AssertNotNull(gameplayOptionsService);
		// The mode is written in this order: into the session lobby data under the definition's
		// name, then the new-game screen is refreshed, then the gameplay options service is set.
		sessionService.Session.SetLobbyData(tutorialSettingDefinition.LobbyDataName, optionValue);
		Gui.GuiService.GetWindow<NewGameScreen>(true).RefreshNow();
		gameplayOptionsService.TutorialMode = optionValue;
	}

	private void OnToggleBeginnerCb(GameObject obj = null)
	{
		if (currentlySelectedTutorial != SelectedTutorial.Beginner)
		{
			currentlySelectedTutorial = SelectedTutorial.Beginner;
		}
		// Toggle states are set here as well, before RefreshNow, so the click shows at once.
		BeginnerToggle.State = true;
		AdvancedToggle.State = false;
		ExpertToggle.State = false;
		Gui.PlaySound(2483945049u);
		RefreshNow();
	}

	private void OnToggleAdvancedCb(GameObject obj = null)
	{
		if (currentlySelectedTutorial != SelectedTutorial.Advanced)
		{
			currentlySelectedTutorial = SelectedTutorial.Advanced;
		}
		BeginnerToggle.State = false;
		AdvancedToggle.State = true;
		ExpertToggle.State = false;
		Gui.PlaySound(2483945049u);
		RefreshNow();
	}

	private void OnToggleExpertCb(GameObject obj = null)
	{
		if (currentlySelectedTutorial != SelectedTutorial.Expert)
		{
			currentlySelectedTutorial = SelectedTutorial.Expert;
		}
		BeginnerToggle.State = false;
		AdvancedToggle.State = false;
		ExpertToggle.State = true;
		Gui.PlaySound(2483945049u);
		RefreshNow();
	}

	private void OnDoubleClickBeginnerCb(GameObject obj = null)
	{
		currentlySelectedTutorial = SelectedTutorial.Beginner;
		Validate();
		// Validate has already hidden the window when this sound plays.
		Gui.PlaySound(4186688846u);
	}

	private void OnDoubleClickAdvancedCb(GameObject obj = null)
	{
		currentlySelectedTutorial = SelectedTutorial.Advanced;
		Validate();
		Gui.PlaySound(4186688846u);
	}

	private void OnDoubleClickExpertCb(GameObject obj = null)
	{
		currentlySelectedTutorial = SelectedTutorial.Expert;
		Validate();
		Gui.PlaySound(4186688846u);
	}

	/// <summary>
	/// Cancelling writes TutorialNone, so closing without a choice still leaves an explicit
	/// tutorial mode.
	/// </summary>
	private void OnCancelCb()
	{
		SetupTutorial(GameSettingsConstants.TutorialNone);
		Gui.GuiService.HideWindow(this);
	}

	private void OnValidateCb()
	{
		Validate();
	}
}
