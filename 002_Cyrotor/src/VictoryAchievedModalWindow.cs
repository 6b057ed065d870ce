/*
 * Shows the end-of-game popup: victory or defeat for the player, the winning empires with their
 * victory types, and a description naming the winner or alliance. Bind must run before the window
 * is shown, since it gathers the winners, binds the victory screen with a summary and subscribes
 * to session changes; OnBeginShow then fills the labels from that data and drops the game
 * reference. The player can keep playing in single-player sessions or leave through the score
 * screen button, which disconnects the client, and a closed session triggers the same exit.
 * Unbind, run when hiding ends, clears the lists and the session subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

public class VictoryAchievedModalWindow : GuiModalWindow
{
	public AgePrimitiveLabel OutcomeTitle;

	public AgePrimitiveImage OutcomeImage;

	public AgeTransform WinnerListGroup;

	public AgeTransform WinnerList;

	public GameObject WinnerItemPrefab;

	public AgePrimitiveLabel DescriptionLabel;

	public AgeControlButton ContinueButton;

	public AgeTransform ScoreScreenButton;

	private ExtendedGuiElement victoryAchievedGuiElement;

	/// <summary>
	/// One entry per winning empire, pairing its leader name with the enabled victory conditions it
	/// has achieved.
	/// </summary>
	private List<Pair<string, List<StaticString>>> winnersAndVictories = new List<Pair<string, List<StaticString>>>();

	/// <summary>
	/// One entry per winning alliance, added by its first winning member found and holding that
	/// member's victories.
	/// </summary>
	private List<Pair<string, List<StaticString>>> alliancesAndVictories = new List<Pair<string, List<StaticString>>>();

	private Game game;

	private Session session;

	private string localizedAlliance;

	private bool victory;

	public override bool HandleInput(StaticString inputAction)
	{
		// Every input action is reported as handled, and none of them closes or changes the popup.
		return true;
	}

	public void Bind(EventVictoryAchieved eventVictory = null)
	{
		winnersAndVictories.Clear();
		alliancesAndVictories.Clear();
		IGameService gameService = Services.GetService<IGameService>();
		Gui.AssertNotNull(gameService);
		game = (gameService.Game as Game);
		Gui.AssertNotNull(game);
		IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
		Gui.Assert(victoryManagementService != null);
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		Gui.Assert(allianceRepositoryService != null);
		// Flags empire indices already covered by a recorded alliance, so later winning members of
		// that alliance add no second entry.
		bool[] recordedAllianceMembers = new bool[game.EmpiresCount];
		Array.Clear(recordedAllianceMembers, 0, recordedAllianceMembers.Length);
		foreach (MajorEmpire enumerableMajorEmpire in game.EnumerableMajorEmpires)
		{
			if (enumerableMajorEmpire.HasAchievedAnyVictory())
			{
				List<StaticString> achievedVictories = new List<StaticString>();
				foreach (VictoryConditionDefinition item in victoryManagementService.VictoryConditionsEnabledThisGame)
				{
					if (enumerableMajorEmpire.HasAchievedVictory(item.Name))
					{
						achievedVictories.Add(item.Name);
					}
				}
				Alliance alliance = allianceRepositoryService.FindAllianceOf(enumerableMajorEmpire);
				if (alliance != null && !recordedAllianceMembers[enumerableMajorEmpire.Index])
				{
					localizedAlliance = ((localizedAlliance == null) ? alliance.LocalizedName : string.Empty);
					alliancesAndVictories.Add(new Pair<string, List<StaticString>>(alliance.LocalizedName, achievedVictories));
					foreach (AllianceEmpire allianceEmpire in alliance)
					{
						recordedAllianceMembers[allianceEmpire.Empire.Index] = true;
					}
				}
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(enumerableMajorEmpire.Index);
				winnersAndVictories.Add(new Pair<string, List<StaticString>>(guiEmpire.GetLeaderName(Gui.PlayerEmpire), achievedVictories));
			}
		}
		// The player's own outcome picks the Victory or Defeat variants of the title and image.
		victory = (Gui.PlayerEmpire as MajorEmpire).HasAchievedAnyVictory();
		// The victory screen window is fetched and bound with a fresh end-game summary here.
		EndGameSummary endGameSummary = new EndGameSummary(game);
		VictoryScreen window = Gui.GuiService.GetWindow<VictoryScreen>(true);
		window.Bind(endGameSummary, false);
		ISessionService sessionService = Services.GetService<ISessionService>();
		if (sessionService != null)
		{
			session = (sessionService.Session as Session);
			if (session != null)
			{
				session.SessionChange += OnSessionChanged;
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		victoryAchievedGuiElement = Gui.GetExtendedGuiElement("NotificationVictoryAchieved");
	}

	protected override void Unload()
	{
		victoryAchievedGuiElement = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		Gui.PlaySoundTag(Gui.GetSoundDefinition(victoryAchievedGuiElement, GuiNotification.SoundTag.OnLoadEvent));
		Gui.PlaySoundTag(Gui.GetSoundDefinition(victoryAchievedGuiElement, GuiNotification.SoundTag.OnFirstShow));
		// Title and image keys are the element's base title and large icon with Victory or Defeat
		// appended.
		OutcomeTitle.Text = Gui.Localize(victoryAchievedGuiElement.Title + ((!victory) ? "Defeat" : "Victory"));
		OutcomeImage.Image = AgeManager.Instance.FindDynamicTexture(string.Concat(victoryAchievedGuiElement.Icons[Gui.ImageSize.Large], victory ? "Victory" : "Defeat"));
		FillWinnerInformation();
		MainContainer.ArrangeChildren(true);
		ContinueButton.Visible = false;
		if (session != null)
		{
			// Continue is offered only in single-player sessions; with no session it stays hidden.
			ContinueButton.Visible = (session.SessionMode == SessionMode.Single);
		}
		// The game reference is only needed by FillWinnerInformation above, so it is dropped once
		// the text is filled.
		game = null;
		Services.GetService<IEndTurnService>().GameClientStateChange += EndTurnService_GameClientStateChange;
		Gui.GuiGameWindowService.SavingStatusChanged += IGuiGameWindowService_SavingStatusChanged;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		Gui.PlaySoundTag(Gui.GetSoundDefinition(victoryAchievedGuiElement, GuiNotification.SoundTag.OnHide));
	}

	protected override void OnEndHide()
	{
		Services.GetService<IEndTurnService>().GameClientStateChange -= EndTurnService_GameClientStateChange;
		Gui.GuiGameWindowService.SavingStatusChanged -= IGuiGameWindowService_SavingStatusChanged;
		Unbind();
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Runs again whenever a turn state or saving status change marks the window dirty,
		// updating whether the score screen button is usable.
		Gui.GuiGameWindowService.DisableButtonIfSavingOrNotReady(ScoreScreenButton, Gui.Localize("%NotificationVictoryScoreScreenDescription"));
	}

	private void Unbind()
	{
		winnersAndVictories.Clear();
		alliancesAndVictories.Clear();
		game = null;
		if (session != null)
		{
			session.SessionChange -= OnSessionChanged;
			session = null;
		}
	}

	private void FillWinnerInformation()
	{
		Gui.Assert(game != null);
		if (game == null)
		{
			WinnerListGroup.Visible = false;
			return;
		}
		// More than one winning empire switches to the list; otherwise the description names the
		// single entry at index 0.
		WinnerListGroup.Visible = (winnersAndVictories.Count > 1);
		if (WinnerListGroup.Visible)
		{
			FillMultipleWinnersInformation();
		}
		else
		{
			FillUniqueWinnerInformation(winnersAndVictories[0].First, winnersAndVictories[0].Second);
		}
	}

	private void FillUniqueWinnerInformation(string empireLocalizedName, List<StaticString> victories)
	{
		DescriptionLabel.Text = BuildDescription(empireLocalizedName, victories);
		localizedAlliance = null;
	}

	private string BuildVictoriesString(List<StaticString> victories)
	{
		// Victory titles are localized and joined with ", "; a null list yields an empty string.
		string victoriesText = string.Empty;
		if (victories == null)
		{
			return victoriesText;
		}
		for (int i = 0; i < victories.Count; i++)
		{
			if (i > 0)
			{
				victoriesText += ", ";
			}
			victoriesText += Gui.Localize(Gui.GetTitle(victories[i]));
		}
		return victoriesText;
	}

	private void FillMultipleWinnersInformation()
	{
		// One row per achieved victory, not per empire; e.g. empire A with two victories and B
		// with one gives rows (A, v1), (blank, v2), (B, v3).
		int rowCount = 0;
		for (int i = 0; i < winnersAndVictories.Count; i++)
		{
			rowCount += winnersAndVictories[i].Second.Count;
		}
		WinnerList.ReserveChildren(rowCount, WinnerItemPrefab.transform, "Item");
		int rowIndex = 0;
		for (int j = 0; j < winnersAndVictories.Count; j++)
		{
			Pair<string, List<StaticString>> pair = winnersAndVictories[j];
			for (int k = 0; k < pair.Second.Count; k++)
			{
				VictoryAchievedWinnerItem component = WinnerList.Children[rowIndex++].GetComponent<VictoryAchievedWinnerItem>();
				if (component != null)
				{
					component.Refresh((k != 0) ? null : pair.First, pair.Second[k]);
				}
			}
		}
		// Rows reserved earlier but not filled this time are hidden.
		int leftoverRowIndex = rowIndex;
		while (leftoverRowIndex < WinnerList.Children.Count)
		{
			WinnerList.Children[leftoverRowIndex].Visible = false;
			leftoverRowIndex++;
		}
		// With exactly one alliance among the winners the description names it; otherwise the
		// Multiple variant is used with no name.
		if (alliancesAndVictories.Count == 1)
		{
			DescriptionLabel.Text = BuildDescription(alliancesAndVictories[0].First, alliancesAndVictories[0].Second);
		}
		else
		{
			DescriptionLabel.Text = BuildDescription(null, null);
		}
		localizedAlliance = null;
	}

	private string BuildDescription(string localizedWinner, List<StaticString> victories)
	{
		StaticString key = victoryAchievedGuiElement.Description;
		if (string.IsNullOrEmpty(localizedWinner))
		{
			// A null or empty winner selects the Multiple variant of the description key, which is
			// localized with the winner and the joined victories.
			key += "Multiple";
		}
		return Gui.Localize(key, localizedWinner, BuildVictoriesString(victories));
	}

	private void OnContinuePlayingCb(GameObject obj = null)
	{
		Gui.GuiService.HideWindow(this);
	}

	private void OnScoreScreenCb(GameObject obj = null)
	{
		EndGame();
	}

	private void EndGame()
	{
		// The client is disconnected with GameHasEnded before the window hides instantly and the
		// black curtain window is shown.
		if (session != null && session.GameClient is GameClient)
		{
			(session.GameClient as GameClient).Disconnect(GameDisconnectionReason.GameHasEnded);
		}
		Gui.GuiService.HideWindow(this, true);
		Gui.GuiService.ShowWindow<BlackCurtainWindow>(true);
	}

	private void OnSessionChanged(object sender, SessionChangeEventArgs args)
	{
		// Only a closed session matters; the handler unsubscribes itself, and the session is still
		// set during EndGame so its client can be disconnected.
		if (args.Action == SessionChangeAction.Closed)
		{
			session.SessionChange -= OnSessionChanged;
			EndGame();
			session = null;
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			base.Dirty = true;
		}
	}

	private void IGuiGameWindowService_SavingStatusChanged(object sender, EventArgs e)
	{
		base.Dirty = true;
	}
}
