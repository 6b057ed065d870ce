using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The main menu as the player uses it: its entries' clicks reach MainMenuScreen's handlers, which open the lobby (the new game
	// screen), ask before quitting, or open a lobby that needs Steam.
	[Collection("Unity frame loop")]
	public class MainMenuTests
	{
		const int MaximumFrames = 20000;

		static IGuiService GuiService => Services.GetService<IGuiService>();

		static FiniteState RuntimeState => Services.GetService<IRuntimeService>()?.Runtime?.FiniteStateMachine.CurrentState;

		// The main menu, shown with its entries, once the out-game view's scene has loaded.
		internal static MainMenuScreen MainMenu(ref int frames)
		{
			int start = frames;
			Func<MainMenuScreen> shown = () => GuiService?.GetWindow<MainMenuScreen>(false) is MainMenuScreen menu && menu.Visible
				&& Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView is OutGameView view && view.IsSceneLoaded
				&& menu.MainMenuItemsContainer.GetChildren<MainMenuItem>().Count > 0 ? menu : null;
			PlayerLoop.Run(() => shown() != null || ++start > MaximumFrames);
			frames = start;
			return shown();
		}

		// The entry's click, as its button hands it on.
		internal static void Click(MainMenuScreen menu, string entry) =>
			menu.MainMenuItemsContainer.GetChildren<MainMenuItem>().Single(item => item.MainMenuEntry.Name == entry).SendMessage("OnClickCb");

		// The setting's drop list, as the player picks its item of that title: the item selected, the list's selection handed on.
		static void Choose(NewGameScreen screen, string setting, string title)
		{
			SettingDropListItem dropList = screen.GetComponentsInChildren<SettingDropListItem>().Single(entry => entry.SettingDefinition.Name == setting);
			dropList.DropList.SelectedItem = dropList.DropList.LabelTable.Select(label => Gui.Localize(label)).ToList().IndexOf(title);
			dropList.SendMessage("OnDropListSelectionCb", dropList.DropList.gameObject);
		}

		// New game, its settings picked through their drop lists, reaches the first turn; the game menu's exit to desktop asks first (cancelled
		// here); the game quit through the game menu, Quick start (New game's sub-entry once a game has been played) starts a second game with
		// the same settings at once.
		[Fact]
		public void NewGameWithTheSettingsPickedAndQuickStartAfterQuittingReachTheFirstTurn()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				int frames = 0;
				MainMenuScreen menu = MainMenu(ref frames);
				Assert.Equal(new[] { "MainMenuNewGame", "MainMenuLoadGame", "MainMenuJoinGame", "MainMenuSettings", "MainMenuMods", "MainMenuResourcesExport",
					"MainMenuJournal", "MainMenuCredits", "MainMenuExit" }, menu.MainMenuItemsContainer.GetChildren<MainMenuItem>().Select(item => item.MainMenuEntry.Name));
				Assert.Equal(new[] { "New game", "Load game", "Join game", "Settings", "Mods", "Resources export", "Journal", "Credits", "Exit" },
					menu.MainMenuItemsContainer.GetChildren<MainMenuItem>().Select(item => Gui.Localize(item.TitleLabel.Text)));

				Click(menu, "MainMenuNewGame");
				NewGameScreen screen = GuiService.GetWindow<NewGameScreen>(false);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				Assert.True(screen.Visible);
				Assert.Equal("Game", Gui.Localize(screen.GetComponentInChildren<NewGameCategoryPanel>().CategoryNameLabel.Text));
				Choose(screen, "CompetitorCount", "3");
				Choose(screen, "GameSpeed", "Fast");

				screen.SendMessage("OnClickStartCb");
				PlayerLoop.Run(() => program.Client?.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
				Assert.IsType<GameClientState_Turn_Main>(program.Client.CurrentState);
				Assert.Equal(0, program.Client.Game.Turn);
				Assert.Equal(3, program.Client.Game.Empires.OfType<MajorEmpire>().Count());
				Assert.Equal("Fast", program.Client.Game.GameSpeed.ToString());

				GameClient first = program.Client;
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				GuiService.GetWindow<GameMenuModalWindow>().SendMessage("OnExitToDesktopCb");
				Assert.Equal("Leave this game and close the program?", GuiService.GetWindow<MessageBoxWindow>().Message);
				GuiService.GetWindow<MessageBoxWindow>().SendMessage("OnCancelCb");
				GuiService.GetWindow<GameMenuModalWindow>().SendMessage("OnQuitGameCb");
				GuiService.GetWindow<MessageBoxWindow>().SendMessage("OnValidateCb");
				Assert.Same(menu, MainMenu(ref frames));
				MainMenuSubItem quickStart = menu.MainMenuItemsContainer.GetChildren<MainMenuItem>().Single(item => item.MainMenuEntry.Name == "MainMenuNewGame")
					.SubItemsContainer.GetChildren<MainMenuSubItem>().Single(item => item.MainMenuSubEntry.Name == "MainMenuQuickStart");
				PlayerLoop.Run(() => quickStart.AgeTransform.Visible || ++frames > MaximumFrames);
				Assert.True(quickStart.AgeTransform.Visible);

				quickStart.SendMessage("OnClickCb");
				PlayerLoop.Run(() => (program.Client != first && program.Client?.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.IsType<GameClientState_Turn_Main>(program.Client.CurrentState);
				Assert.NotSame(first, program.Client);
				Assert.Equal(0, program.Client.Game.Turn);
				Assert.Equal(3, program.Client.Game.Empires.OfType<MajorEmpire>().Count());
				Assert.Equal("Fast", program.Client.Game.GameSpeed.ToString());
			}
		}

		// A whisper typed in the lobby's chat as the global tab posts it (recipient global) goes to its member alone: whisper, not global.
		[Fact]
		public void AWhisperInTheLobbyChatIsAWhisperAlone()
		{
			using (new Definitions.ProgramRun())
			{
				int frames = 0;
				Click(MainMenu(ref frames), "MainMenuNewGame");
				NewGameScreen screen = GuiService.GetWindow<NewGameScreen>(false);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				IChatClientService chat = Services.GetService<IChatClientService>();
				Assert.True(chat.PostMessage(new ChatMessage("/w DefaultPlayerName hello", ChatMessageOption.RecipientGlobal)));
				Assert.Equal("hello", chat.ReadOnlyMessages.Last().Text);
				Assert.Equal(ChatMessageOption.RecipientWhisper, chat.ReadOnlyMessages.Last().Option & ChatMessageOption.FilterRecipient);
			}
		}

		// Credits, join game (joining disabled: Steam is not running), mods and resources export show their screens in the menu's place,
		// and each one's back leaves the menu alone on screen; exit asks, then quits.
		[Fact]
		public void TheMenusScreensShowInItsPlaceAndGoBackToItAndExitAsksThenQuits()
		{
			using (new Definitions.ProgramRun())
			{
				int frames = 0;
				MainMenuScreen menu = MainMenu(ref frames);
				foreach ((string entry, GuiWindow screen) in new (string, GuiWindow)[] { ("MainMenuCredits", GuiService.GetWindow<CreditScreen>(false)),
					("MainMenuJoinGame", GuiService.GetWindow<JoinGameScreen>(false)), ("MainMenuMods", GuiService.GetWindow<ModdingScreen>(false)),
					("MainMenuResourcesExport", GuiService.GetWindow<ResourcesExportScreen>(false)) })
				{
					Click(menu, entry);
					PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
					Assert.True(screen.Visible);
					Assert.False(menu.Visible);
					((Cyrotor.Unity.Input.IInputHandler)screen).HandleInput(InputAction.Exit);
					Assert.Same(menu, MainMenu(ref frames));
					Assert.False(screen.Visible);
				}
				Assert.False(GuiService.GetWindow<JoinGameScreen>(false).JoinButton.Enable);

				Click(menu, "MainMenuExit");
				MessageBoxWindow box = GuiService.GetWindow<MessageBoxWindow>(false);
				PlayerLoop.Run(() => box.Visible || ++frames > MaximumFrames);
				Assert.True(box.Visible);

				box.SendMessage("OnValidateCb");
				Assert.False(PlayerLoop.Run(() => ++frames > MaximumFrames));
			}
		}

		// A Public lobby needs Steam: the player is told, and the main menu comes back.
		[Fact]
		public void APublicLobbyWithoutSteamGoesBackToTheMainMenu()
		{
			using (new Definitions.ProgramRun())
			{
				int frames = 0;
				MainMenuScreen menu = MainMenu(ref frames);
				menu.OpenLobbyAndWatchSessionOpening(SessionMode.Public, false);
				MessageBoxWindow box = GuiService.GetWindow<MessageBoxWindow>(false);
				PlayerLoop.Run(() => box.Visible || ++frames > MaximumFrames);
				Assert.True(box.Visible);
				PlayerLoop.Run(() => RuntimeState is RuntimeState_OutGame || ++frames > MaximumFrames);
				Assert.IsType<RuntimeState_OutGame>(RuntimeState);
				box.SendMessage("OnValidateCb");
				Assert.Same(menu, MainMenu(ref frames));
				Assert.False(box.Visible);
			}
		}
	}
}
