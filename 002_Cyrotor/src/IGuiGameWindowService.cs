/*
 * Defines the game-window service. It exposes the player's empire, the focused node, star system
 * and planet, the current galaxy view level and client state type, and read-only flags for
 * screens, modals, notifications, loading, battle, scan view and saving. Three events report
 * changes to screen visibility, scan view and saving status. Callers move the camera through
 * SetGalaxyViewLevel, the galaxy overview requests and the star-system management request.
 * DisableButtonIfSavingOrNotReady lets a button be disabled with a tooltip while the game is
 * saving or not ready.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public interface IGuiGameWindowService : IService
{
	event EventHandler ScreenVisibilityChanged;

	event EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

	event EventHandler SavingStatusChanged;

	Empire PlayerEmpire { get; }

	GameNode FocusedGameNode { get; set; }

	StarSystemNode FocusedStarSystemNode { get; }

	Planet FocusedPlanet { get; set; }

	GalaxyViewLevel CurrentGalaxyViewLevel { get; }

	Type CurrentGameClientStateType { get; set; }

	bool GameReady { get; }

	bool GuiWindowsLoaded { get; }

	bool IsAnyScreenVisible { get; }

	bool IsAnyNotificationVisible { get; }

	bool IsAnyModalVisible { get; }

	bool IsInLoadingWindow { get; }

	bool IsInBattle { get; }

	bool IsInScanView { get; }

	bool IsInNormalView { get; }

	bool CanToggleScanView { get; }

	bool CanEndTurnByShortcut { get; }

	bool IsSaving { get; set; }

	bool IsCurrentClientStateReady();

	bool IsClientStateReady(Type stateType);

	void DisableNotificationAutoPopupUntilNextGalaxyViewLevelChange();

	void SetGalaxyViewLevel(GalaxyViewLevel galaxyViewLevel, float transitionDuration);

	/// <summary>
	/// Two overloads pick the focus target: an entity that has a galaxy position, or a plain
	/// position vector.
	/// </summary>
	void RequestGalaxyOverviewViewLevel(IGameEntityWithGalaxyPosition entityToFocus);

	void RequestGalaxyOverviewViewLevel(Vector3 transformToFocusOn);

	void RequestStarSystemManagementViewLevel(GameEntityGUID starSystemNodeGUID);

	void ShowQuestLocation(Quest quest, QuestStep step);

	void ToggleScanView();

	GuiModalWindow GetFirstVisibleModalWindow();

	/// <summary>
	/// previouslyEnabled defaults to true when a caller leaves it out.
	/// </summary>
	void DisableButtonIfSavingOrNotReady(AgeTransform button, string tooltipContent, bool previouslyEnabled = true);
}
