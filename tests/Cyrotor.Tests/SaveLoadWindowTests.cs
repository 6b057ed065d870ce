/*
 * Drives the save and load windows as a player would. Unity's SendMessage calls a window's button
 * callbacks by name, input actions go through the GUI manager, and frames run until the expected
 * state appears. The first test saves, quick-saves, ends a turn, loads the titled save back to
 * turn 0, and deletes it. The second saves, leaves to the main menu, loads from there, and then
 * uses Load Last Save. The third deletes the save file after choosing it and expects the failure
 * message.
 */
using System;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Save and load from the windows: the game menu's save and load (LoadSaveModalWindow), the main menu's load (the same window
	// under the name OutGameLoadModalWindow), and a load that is refused.
	[Collection("Unity frame loop")]
	public class SaveLoadWindowTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void AGameSavedFromTheGameMenuIsListedLoadsAtItsTurnAndIsDeleted()
		{
			// The random GUID keeps the title unique among saves already on disk. Choose uses
			// Single, which throws unless exactly one line matches.
			string title = "Window save " + Guid.NewGuid().ToString("N");
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = StartGame(program);
				GameMenuModalWindow menu = Gui.GuiService.GetWindow<GameMenuModalWindow>();
				LoadSaveModalWindow window = (LoadSaveModalWindow)Gui.GuiService.GetWindow("LoadSaveModalWindow");
				// One counter serves every wait in this test, so MaximumFrames bounds their total,
				// not each wait.
				int frames = 0;
				// The game menu's save callback opens the shared window in Save mode.
				menu.SendMessage("OnSaveGameCb", null);
				Assert.Equal(LoadSaveModalWindow.LoadSaveType.Save, window.LoadSaveMode);
				window.SaveNameTextField.ReplaceInputText(title);
				window.SendMessage("OnSaveNameTextFieldChangeCb", null);
				window.SendMessage("OnSaveCb", null);
				// ?. because no save descriptor exists until the first save completes.
				PlayerLoop.Run(() => Services.GetService<IGameSerializationService>().GameSaveDescriptor?.Title == title || ++frames > MaximumFrames);

				// The quick save key.
				((GuiManager)Gui.GuiService).HandleInput(InputAction.QuickSave);
				PlayerLoop.Run(() => Services.GetService<IGameSerializationService>().GameSaveDescriptor.Title == "%QuickSaveFileName" || ++frames > MaximumFrames);
				Assert.Equal(GameSaveDescriptor.SaveType.QuickSave, Services.GetService<IGameSerializationService>().GameSaveDescriptor.Type);

				// Ending the turn makes the autosave that the list is checked for below.
				Services.GetService<IEndTurnService>().TryToEndTurn();
				PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				menu.SendMessage("OnLoadGameCb", null);
				Assert.Equal(GameSaveDescriptor.SaveType.QuickSave, ((GameSaveDescriptor)Choose(window, "%QuickSaveFileName").Data).Type);
				// The turn's autosave and the quick save are listed under their names.
				Assert.Contains(window.GuiTable.LinesTable.GetChildren<GuiTableLine>().Where(line => (line.Data as GameSaveDescriptor)?.Title == "%AutoSaveFileName")
					.SelectMany(line => line.GetComponentsInChildren<AgePrimitiveLabel>()), label => label.Text == "Autosave");
				Assert.Contains(Choose(window, "%QuickSaveFileName").GetComponentsInChildren<AgePrimitiveLabel>(), label => label.Text == "Quick save");
				Choose(window, title).SendMessage("OnLineSelectionCb", null);
				window.SendMessage("OnLoadCb", null);
				// The load waits on a message box, and its validate callback lets the load go on.
				Gui.GuiService.GetWindow<MessageBoxWindow>().SendMessage("OnValidateCb");
				// A loaded game comes with a new client object, so the wait is for program.Client
				// to change and the windows to be ready.
				PlayerLoop.Run(() => (program.Client != client && Gui.GuiGameWindowService.GameReady) || ++frames > MaximumFrames);
				// The titled save was made before the turn ended, so loading it goes back to turn
				// 0.
				Assert.Equal(0, program.Client.Game.Turn);
				Assert.Equal(title, Services.GetService<IGameSerializationService>().GameSaveDescriptor.Title);

				menu.SendMessage("OnLoadGameCb", null);
				GuiTableLine line = Choose(window, title);
				// The file path is read before the delete, because the line and its descriptor
				// leave the list afterwards.
				string path = ((GameSaveDescriptor)line.Data).SourceFileName;
				line.SendMessage("OnLineSelectionCb", null);
				window.SendMessage("OnDeleteCb", null);
				Gui.GuiService.GetWindow<MessageBoxWindow>().SendMessage("OnValidateCb");
				Func<bool> listed = () => window.GuiTable.LinesTable.GetChildren<GuiTableLine>().Any(item => (item.Data as GameSaveDescriptor)?.Title == title);
				// The list updates over frames, and the wait ends once the line is gone.
				PlayerLoop.Run(() => !listed() || ++frames > MaximumFrames);
				Assert.False(File.Exists(path));
				Assert.False(listed());
			}
		}

		[Fact]
		public void TheMainMenusLoadGameListsASaveAndLoadsItAndLoadLastSaveLoadsTheNewest()
		{
			// Declared outside the using so finally can delete the save file even when an
			// assertion or the program run throws.
			string path = null;
			try
			{
				using (Definitions.ProgramRun program = new Definitions.ProgramRun())
				{
					string title = "Main menu save " + Guid.NewGuid().ToString("N");
					path = SaveAndLeave(program, title);
					Gui.GuiService.GetWindow<MainMenuScreen>().SendMessage("OnClickMainMenuLoadGame");
					LoadSaveModalWindow window = (LoadSaveModalWindow)Gui.GuiService.GetWindow("OutGameLoadModalWindow");
					Choose(window, title).SendMessage("OnLineSelectionCb", null);
					window.SendMessage("OnLoadCb", null);
					int frames = 0;
					// From the main menu no client exists before the load, so the wait is for one
					// to appear.
					PlayerLoop.Run(() => (program.Client != null && Gui.GuiGameWindowService.GameReady) || ++frames > MaximumFrames);
					Assert.Equal(path, Services.GetService<IGameSerializationService>().GameSaveDescriptor.SourceFileName);

					// F1 then F3: the economy screen takes the empire screen's place (the screens' stack shows one at a time), and leaving
					// the game hides it; a screen left shown was hidden as the next game launched, its tutorial key's service gone.
					EconomyScreen economy = Gui.GuiService.GetWindow<EconomyScreen>();
					((GuiManager)Gui.GuiService).HandleInput(InputAction.EmpireScreen);
					((GuiManager)Gui.GuiService).HandleInput(InputAction.EconomyScreen);
					PlayerLoop.Run(() => economy.Visible || ++frames > MaximumFrames);
					Assert.False(Gui.GuiService.GetWindow<EmpireScreen>().Shown);
					program.Client.Disconnect(GameDisconnectionReason.ClientLeft);
					// Leaving is complete when the main menu shows and the client is gone.
					PlayerLoop.Run(() => (Gui.GuiService.GetWindow<MainMenuScreen>().Visible && program.Client == null) || ++frames > MaximumFrames);
					Assert.False(economy.Shown);
					// The save just made is the newest, so Load Last Save is expected to load the
					// same file.
					Gui.GuiService.GetWindow<MainMenuScreen>().SendMessage("OnClickMainMenuLoadLastSave");
					PlayerLoop.Run(() => (program.Client != null && Gui.GuiGameWindowService.GameReady) || ++frames > MaximumFrames);
					Assert.NotNull(program.Client);
					Assert.Equal(path, Services.GetService<IGameSerializationService>().GameSaveDescriptor.SourceFileName);
				}
			}
			finally
			{
				if (path != null)
				{
					File.Delete(path);
				}
			}
		}

		[Fact]
		public void ASaveWhoseFileIsGoneIsRefusedWithItsMessage()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				string title = "Gone save " + Guid.NewGuid().ToString("N");
				string path = SaveAndLeave(program, title);
				Gui.GuiService.GetWindow<MainMenuScreen>().SendMessage("OnClickMainMenuLoadGame");
				LoadSaveModalWindow window = (LoadSaveModalWindow)Gui.GuiService.GetWindow("OutGameLoadModalWindow");
				Choose(window, title).SendMessage("OnLineSelectionCb", null);
				// Deleted after the line is chosen and before the load, so the window holds a
				// descriptor whose file no longer exists.
				File.Delete(path);
				window.SendMessage("OnLoadCb", null);
				MessageBoxWindow message = Gui.GuiService.GetWindow<MessageBoxWindow>();
				int frames = 0;
				PlayerLoop.Run(() => message.Visible || ++frames > MaximumFrames);
				Assert.True(message.Visible);
				// Compared with the localized text rather than a fixed string, so the check holds
				// in any language.
				Assert.Equal(AgeLocalizer.Instance.LocalizeString("%WarningGameFailedToStartDescription"), message.Message);
				// The runtime stays in its out-of-game state, and no client is created.
				Assert.IsType<RuntimeState_OutGame>(Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState);
				Assert.Null(program.Client);
			}
		}

		// A new game saved under that title, then left for the main menu as the game menu's Quit leaves it: the save's file.
		static string SaveAndLeave(Definitions.ProgramRun program, string title)
		{
			GameClient client = StartGame(program);
			string path = null;
			// The callback hands back the saved file's path, and the loop below waits for it.
			Services.GetService<IGameSerializationService>().SaveGame(title, title, GameSaveOptions.None, saved => path = saved);
			int frames = 0;
			PlayerLoop.Run(() => path != null || ++frames > MaximumFrames);
			client.Disconnect(GameDisconnectionReason.ClientLeft);
			// frames keeps counting from the save wait, so both waits share one MaximumFrames
			// budget.
			PlayerLoop.Run(() => (Gui.GuiService.GetWindow<MainMenuScreen>().Visible && program.Client == null) || ++frames > MaximumFrames);
			return path;
		}

		// A new single game, run until its windows are ready for the player.
		static GameClient StartGame(Definitions.ProgramRun program)
		{
			GameClient client = program.NewSingleGame(MaximumFrames);
			int frames = 0;
			// The same GameReady flag that the load waits check.
			PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
			return client;
		}

		// The line of the window's list that shows the save of that title.
		static GuiTableLine Choose(LoadSaveModalWindow window, string title)
		{
			// One frame runs before the list is read, so lines the window added on opening are in
			// place when Single looks for the title.
			PlayerLoop.RunFrame();
			return window.GuiTable.LinesTable.GetChildren<GuiTableLine>().Single(line => (line.Data as GameSaveDescriptor)?.Title == title);
		}
	}
}
