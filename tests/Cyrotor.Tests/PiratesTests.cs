using System.Collections.Generic;
using System.Linq;
using AI;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The pirates of a new game: their power points grow each turn to their next power level, which spawns a lair near each major
	// empire; a lair spawns a pirate fleet once the turns before the fleet spawn have run out. A pirate mark that the other major
	// empire puts on the player's home system shows on its label, whose buyout button buys it off: the player pays its cost and
	// the mark ends with the turn. The player's lair's system label opens the pirates' diplomacy window with its portrait, whose
	// card buys a mark, which the game overlay's pirate mark panel places on the other major's home system.
	[Collection("Unity frame loop")]
	public class PiratesTests
	{
		const int MaximumFrames = 5000;
		const int Turns = 5;

		[Fact]
		public void PirateLairsAppearAndSpawnTheirFleetsOverTurns()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				// A galaxy of the fleets' fixed seed: in a galaxy of the clock's seed, the player's empire at times got no lair.
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				PirateEmpire pirates = client.Game.EnumerablePirateEmpires.Single();
				IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
				Assert.Empty(service.Lairs);

				int frames = 0;
				for (int turn = 1; turn <= Turns && !pirates.GetAgency<DepartmentOfDefense>().Fleets.Any(); turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => Definitions.TurnBegun(client, turn) || ++frames > MaximumFrames);
				}

				// A lair near each major empire, each with its fleet.
				Assert.Equal(client.Game.EnumerableMajorEmpires.Select(item => item.Index), service.Lairs.Select(item => item.TargetEmpireIndex).OrderBy(index => index));
				Assert.All(service.Lairs, lair => Assert.Equal(1, lair.PirateFleetCount));
				// Each lair's fleet, at its lair, of the ship design that the power level's fleet spawn names.
				Fleet[] fleets = pirates.GetAgency<DepartmentOfDefense>().Fleets.ToArray();
				Assert.Equal(service.Lairs.Count, fleets.Length);
				Assert.All(service.Lairs, lair => Assert.Single(fleets, fleet => fleet.NodePosition.Equals(lair.NodePosition)));
				Assert.All(fleets, fleet => Assert.Equal("ShipDesignAttack01Sophons", Assert.Single(fleet.Ships).ShipDesign.DefaultName.ToString()));

				// The other major empire buys a pirate mark and puts it on the player's home system, which its vision shows it, as its
				// player's client posts them (the test acts as that player): the pirates' fleet near the system takes it.
				MajorEmpire empire = (MajorEmpire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
				MajorEmpire other = client.Game.EnumerableMajorEmpires.Single(item => item != empire);
				StarSystemNode home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystemNode;
				home.Visibility.SetLayer(other, EntityVisibility.Layer.Visible);
				EntityActionDefinition buying = EntityActionDefinition.GetEntityActionDefinition("BuyPirateMarkAction");
				Assert.Equal(PostOrderResponse.Processed, Definitions.Post(other.PlayerControllers.Client, new OrderEntityAction(other.Index, buying, other, buying.BuildEntityActionContext(other, pirates)), MaximumFrames));
				Assert.Equal(1f, other.GetPropertyValue("PirateMarksStock"));
				EntityActionDefinition marking = EntityActionDefinition.GetEntityActionDefinition(AttackSystemPirateDiplomaticAction.ActionDefinitionReference);
				Assert.Equal(PostOrderResponse.Processed, Definitions.Post(other.PlayerControllers.Client, new OrderEntityAction(other.Index, marking, other, marking.BuildEntityActionContext(other, home)), MaximumFrames));
				AttackSystemPirateDiplomaticAction mark = service.GetActivePirateMark(other.Index);
				Assert.Same(mark, home.ActivePirateMark);
				Assert.Equal(0f, other.GetPropertyValue("PirateMarksStock"));
				Assert.Equal(5, mark.RemainingTurns);
				Assert.NotEqual(0, mark.ContenderCount);

				// The mark shows on the home system's label; its buyout button, confirmed in the message box, pays five money a turn
				// left, and the mark ends as the turn does.
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>().GetComponentsInChildren<StarSystemLabel>(true).Single(item => item.GameNode == home);
				PlayerLoop.Run(() => label.PirateMarkBuyoutButton.Enable || ++frames > MaximumFrames);
				Assert.True(label.PirateMarkGroup.Visible);
				float money = empire.GetPropertyValue("EmpireMoneyStock");
				label.SendMessage("OnPirateMarkBuyoutCb", null);
				MessageBoxWindow box = Gui.GuiService.GetWindow<MessageBoxWindow>(false);
				PlayerLoop.Run(() => box.Visible || ++frames > MaximumFrames);
				box.SendMessage("OnValidateCb");
				PlayerLoop.Run(() => mark.HasBeenInterrupted || ++frames > MaximumFrames);
				Assert.Equal(money - 25f, empire.GetPropertyValue("EmpireMoneyStock"));
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => service.GetActivePirateMark(other.Index) == null || ++frames > MaximumFrames);
				Assert.Null(home.ActivePirateMark);
				Assert.Equal(AttackSystemPirateDiplomaticAction.MarkInterruptionCause.BountyPaid, mark.InterruptionCause);

				// The player's lair's system label opens the pirates' diplomacy window, which offers the pirates' actions; its card buys
				// a pirate mark for money.
				PirateLair lair = service.Lairs.Single(item => item.TargetEmpireIndex == empire.Index);
				StarSystemLabel lairLabel = Gui.GuiService.GetWindow<StarSystemLabelsWindow>().GetComponentsInChildren<StarSystemLabel>(true).Single(item => item.GameNode.NodePosition.Equals(lair.NodePosition));
				// The window opens with no error, its portrait bound: the pirates' lip-sync takes the attitude of their power level (1,
				// cold: the hostile pose).
				var errors = new List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				lairLabel.SendMessage("OnClickDiplomacyButton", null);
				PirateDiplomacyModalWindow window = Gui.GuiService.GetWindow<PirateDiplomacyModalWindow>();
				PlayerLoop.Run(() => window.Visible || ++frames > MaximumFrames);
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Empty(errors);
				Assert.Same(pirates, window.PirateEmpire);
				PiratePortraitLipSync lipSync = Assert.IsType<PiratePortraitLipSync>(window.PortraitDisplay.Portrait.LipSync);
				Assert.True(lipSync.GetComponentInChildren<LipSyncAnimatorStateSetter>().Animator.GetBool("State_Haine"));
				PirateDiplomacyActionItem buy = Assert.Single(window.PirateActionsTable.GetComponentsInChildren<PirateDiplomacyActionItem>());
				Assert.Equal("BuyPirateMarkAction", buy.EntityActionDefinitionName.ToString());
				PlayerLoop.Run(() => buy.Button.Enable || ++frames > MaximumFrames);
				money = empire.GetPropertyValue("EmpireMoneyStock");
				buy.SendMessage("OnClickCb", null);
				PlayerLoop.Run(() => empire.GetPropertyValue("PirateMarksStock") > 0f || ++frames > MaximumFrames);
				Assert.Equal(1f, empire.GetPropertyValue("PirateMarksStock"));
				Assert.Equal(money - 15f, empire.GetPropertyValue("EmpireMoneyStock"));

				// The game overlay's pirate mark panel takes the mark's targeting cursor; its click on the other major's home system,
				// which the player sees, marks it.
				Gui.GuiService.HideWindow(window);
				PlayerLoop.Run(() => !window.Visible || ++frames > MaximumFrames);
				PirateMarkInventoryPanel panel = Gui.GuiService.GetWindow<GameOverlayWindow>().PirateMarkPanel;
				panel.SendMessage("OnClickPirateMarkCb", null);
				PirateMarkCursor cursor = Assert.IsType<PirateMarkCursor>(Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor);
				StarSystemNode target = other.GetAgency<DepartmentOfTheInterior>().HomeSystemNode;
				target.Visibility.SetLayer(empire, EntityVisibility.Layer.Visible);
				GalaxyStarSystemCursorTarget system = Object.FindObjectsOfType<GalaxyStarSystemCursorTarget>().Single(item => item.GalaxyStarSystem.StarSystemNode == target);
				((Cyrotor.Unity.View.ICursor)cursor).OnCursorClick(Cyrotor.Unity.Input.Input.MouseButton.Left, new Cyrotor.Unity.View.CursorTarget[] { system });
				PlayerLoop.Run(() => service.GetActivePirateMark(empire.Index) != null || ++frames > MaximumFrames);
				Assert.Same(service.GetActivePirateMark(empire.Index), target.ActivePirateMark);
				Assert.Equal(0f, empire.GetPropertyValue("PirateMarksStock"));

				// The other major buys the player's mark off, as its label's buyout posts it: the mark ends with the turn, and the player
				// reads its mission's report in its window, which pops up as the next turn begins (the election that the turn's end holds
				// skipped), with no error.
				Assert.Equal(PostOrderResponse.Processed, Definitions.Post(other.PlayerControllers.Client, new OrderCancelAttackSystemPirateDiplomaticAction(other.Index, empire.Index, target.ActivePirateMark.Id), MaximumFrames));
				UnityEngine.Application.logMessageReceived += listener;
				PlayerLoop.Run(() => client.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
				int next = client.Game.Turn + 1;
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => (Definitions.TurnBegun(client, next) && Gui.GuiNotificationService.GetNotification<NotificationPirateMissionReport>() != null) || ++frames > MaximumFrames);
				Assert.Same(Gui.GuiNotificationService.GetNotification<NotificationPirateMissionReport>(), Gui.GuiNotificationService.CurrentGuiNotification);
				PirateMissionReportNotificationWindow reportWindow = Gui.GuiService.GetWindow<PirateMissionReportNotificationWindow>();
				AgePrimitiveLabel reportTitle = reportWindow.transform.Find("NotificationTitle").GetComponent<AgePrimitiveLabel>();
				PlayerLoop.Run(() => (reportWindow.Visible && reportTitle.Text.Length > 0) || ++frames > MaximumFrames);
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Equal("Pirate mission report", reportTitle.Text);
				Assert.Equal("The bounty was paid", reportWindow.transform.Find("CauseLabel").GetComponent<AgePrimitiveLabel>().Text);
				Assert.Empty(errors);
			}
		}
	}
}
