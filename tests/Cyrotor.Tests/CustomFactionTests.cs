using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The custom faction as the player makes it on the new game screen: the faction choice window's Add, Edit and Delete open
	// the custom faction panel, whose validation saves the faction and its population in the game folder, read back at each start. A game
	// with it ends its turns with no error.
	[Collection("Unity frame loop")]
	public class CustomFactionTests : IDisposable
	{
		const int MaximumFrames = 20000;

		static IGuiService GuiService => Services.GetService<IGuiService>();

		static string FactionFile(string name) => System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.CustomFactionDirectory, name + ".xml");

		// The new game screen from the main menu's New game, then the faction choice window shown as the player's slot shows it
		// (PlayerCompetitorSlot.OnSelectFactionCb: with the slot's faction, the slot and the session).
		static FactionChoiceModalWindow FactionChoice(out NewGameScreen screen)
		{
			int frames = 0;
			MainMenuTests.Click(MainMenuTests.MainMenu(ref frames), "MainMenuNewGame");
			NewGameScreen newGameScreen = screen = GuiService.GetWindow<NewGameScreen>(false);
			PlayerLoop.Run(() => newGameScreen.Visible || ++frames > MaximumFrames);
			FactionChoiceModalWindow window = GuiService.GetWindow<FactionChoiceModalWindow>(true);
			global::Session session = (global::Session)Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session;
			window.PlayerLobbySlot = Gui.GetPlayerLobbySlot(session);
			window.SelectedGuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(window.PlayerLobbySlot.FactionName);
			window.Session = session;
			GuiService.ShowWindow(window, false);
			PlayerLoop.Run(() => window.Visible || ++frames > MaximumFrames);
			Assert.True(window.Visible);
			return window;
		}

		// The factions that the window's cards show.
		static string[] Cards(FactionChoiceModalWindow window) =>
			window.FactionsTable.GetChildren<FactionCard>().Where(card => card.AgeTransform.Visible).Select(card => card.GuiFaction.Faction.LocalizedName).ToArray();

		// The panel that Add or Edit opens, its faction named and the traits' lines clicked, as the player types and picks them.
		static CustomFactionPanel Edit(FactionChoiceModalWindow window, string handler, string name, params string[] traits)
		{
			window.SendMessage(handler);
			CustomFactionPanel panel = window.GetComponentInChildren<CustomFactionPanel>();
			Assert.True(panel.Shown);
			panel.DetailsPanel.NameTextField.ReplaceInputText(name);
			panel.DetailsPanel.SendMessage("OnLocalizedNameChangedCb");
			foreach (string trait in traits)
			{
				GuiTableLine line = panel.TraitSelectionPanel.AvailableTraits.LinesTable.GetChildren<GuiTableLine>().Single(item => item.AgeTransform.Visible && ((GuiFactionTrait)item.Data).Name == trait);
				line.SendMessage("OnLineSelectionCb", line.gameObject);
			}
			return panel;
		}

		// A faction added with a trait, validated in the panel: saved, listed and selected.
		static MajorFaction Add(FactionChoiceModalWindow window, string name)
		{
			CustomFactionPanel panel = Edit(window, "OnAddFactionCb", name, "FactionTraitIndustrious");
			Assert.True(panel.ValidateButton.Enable, panel.ValidateButton.AgeTransform.AgeTooltip.Content);
			panel.SendMessage("OnValidateCb");
			Assert.False(panel.Shown);
			Assert.Contains(name, Cards(window));
			Assert.Equal(name, window.SelectedGuiFaction.Faction.LocalizedName);
			Assert.True(File.Exists(FactionFile(name)));
			return (MajorFaction)window.SelectedGuiFaction.Faction;
		}

		public CustomFactionTests()
		{
			this.Dispose();
		}

		// The folders that the panel saves in, emptied before and after each test.
		public void Dispose()
		{
			foreach (string folder in new[] { Cyrotor.Unity.Framework.Application.CustomFactionDirectory, Cyrotor.Unity.Framework.Application.CustomPopulationDirectory })
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
		}

		[Fact]
		public void AFactionAddedIsSavedListedChosenAndTheGameStartsWithIt()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				FactionChoiceModalWindow window = FactionChoice(out NewGameScreen screen);
				MajorFaction faction = Add(window, "Custom One");
				Assert.True(window.ValidateButton.Enable);
				// The standard factions' cards show their titles.
				Assert.Subset(window.FactionsTable.GetChildren<FactionCard>().Select(card => card.FactionTitle.Text).ToHashSet(), new HashSet<string> { "Sophons", "Horatio", "Lumeris" });
				// The panel's drop lists showed their items' titles (before their costs): the gameplay affinity, the population, the home planet.
				CustomFactionPanel panel = window.GetComponentInChildren<CustomFactionPanel>(true);
				Assert.Equal(new[] { "Sophons", "Sophons", "Terran home planet" }, new[] { panel.DetailsPanel.GameplayAffinityDroplist, panel.DetailsPanel.VisualAffinityDroplist,
					panel.StartSetupPanel.HomePlanetDroplist }.Select(list => Gui.Localize(Assert.Single(list.LabelTable)).Split('[')[0].Trim()));

				window.SendMessage("OnValidateCb");
				Assert.False(window.Visible);
				Assert.Equal(faction.Name, Gui.GetPlayerLobbySlot(screen.Session).FactionName);
				screen.SendMessage("OnClickStartCb");
				int frames = 0;
				PlayerLoop.Run(() => program.Client?.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
				Assert.IsType<GameClientState_Turn_Main>(program.Client.CurrentState);
				Faction empireFaction = program.Client.Game.Empires[0].Faction;
				Assert.Equal("Custom One", empireFaction.LocalizedName);
				Assert.True(empireFaction.HasTrait("FactionTraitIndustrious"));

				// Its game ends five turns and logs no error: the faction's bailiffs, which each turn's end reads, are in their table.
				var errors = new List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				for (int turn = 1; turn <= 5; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => Definitions.TurnBegun(program.Client, turn) || ++frames > MaximumFrames);
				}
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Equal(5, program.Client.Game.Turn);
				Assert.Empty(errors);
			}
		}

		// The saved faction is listed again after a restart of the main scene, where Edit changes it in its file and Delete
		// (confirmed) removes it and its file.
		[Fact]
		public void ASavedFactionIsReadBackAtTheNextStartThenEditedAndDeleted()
		{
			StaticString name;
			using (new Definitions.ProgramRun())
			{
				name = Add(FactionChoice(out _), "Custom One").Name;
			}

			using (new Definitions.ProgramRun())
			{
				FactionChoiceModalWindow window = FactionChoice(out _);
				FactionCard card = window.FactionsTable.GetChildren<FactionCard>().Single(item => item.GuiFaction.Name == name);
				card.SendMessage("OnToggleFactionCb", card.gameObject);
				Assert.True(window.EditFactionButton.Enable);

				Edit(window, "OnEditFactionCb", "Custom Two").SendMessage("OnValidateCb");
				Assert.Equal("Custom Two", Databases.GetDatabase<MajorFaction>(false).GetValue(name).LocalizedName);
				Assert.Contains("<LocalizedName>Custom Two</LocalizedName>", File.ReadAllText(FactionFile("Custom One")));

				window.SendMessage("OnDeleteFactionCb");
				MessageBoxWindow box = GuiService.GetWindow<MessageBoxWindow>(false);
				int frames = 0;
				PlayerLoop.Run(() => box.Visible || ++frames > MaximumFrames);
				box.SendMessage("OnValidateCb");
				Assert.False(File.Exists(FactionFile("Custom One")));
				Assert.DoesNotContain("Custom Two", Cards(window));
				Assert.False(Databases.GetDatabase<MajorFaction>(false).TryGetValue(name, out _));
			}
		}

		// Traits that cost more than the gameplay affinity's points: the panel can't validate them, and a saved faction that
		// holds them (its file edited by hand) is refused by IsValidCustomFaction and not listed.
		[Fact]
		public void AFactionOverItsPointsIsRefused()
		{
			StaticString name;
			using (new Definitions.ProgramRun())
			{
				FactionChoiceModalWindow window = FactionChoice(out _);
				AgeControlButton validate = Edit(window, "OnAddFactionCb", "Custom Two", "FactionTraitIndustrious", "FactionTraitScholarly").ValidateButton;
				Assert.False(validate.Enable);
				Assert.Contains("The traits cost more points than the faction has.", validate.AgeTransform.AgeTooltip.Content);
				name = Add(window, "Custom One").Name;
			}
			File.WriteAllText(FactionFile("Custom One"), File.ReadAllText(FactionFile("Custom One"))
				.Replace("<Trait Name=\"FactionTraitIndustrious\" />", "<Trait Name=\"FactionTraitIndustrious\" /><Trait Name=\"FactionTraitScholarly\" />"));

			using (new Definitions.ProgramRun())
			{
				FactionChoiceModalWindow window = FactionChoice(out _);
				Assert.True(Databases.GetDatabase<MajorFaction>(false).GetValue(name).IsValidCustomFaction(out int remainingPoints, out _, false));
				Assert.Equal(-5, remainingPoints);
				Assert.DoesNotContain("Custom One", Cards(window));
			}
		}
	}
}
