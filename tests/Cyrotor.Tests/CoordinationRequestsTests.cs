using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// An alliance's coordination requests: the end turn window's request toggle, its panel's attack and defend toggles, the request
	// cursor, and the requests' labels.
	[Collection("Unity frame loop")]
	public class CoordinationRequestsTests
	{
		const int MaximumFrames = 3000;

		// Not in an alliance, the player's request toggle is disabled. Allied with an AI empire through the diplomacy screen, the toggle
		// shows the requests panel; its attack toggle turns the cursor into the request cursor, whose click on the ally's home system
		// creates an attack request there, which the player and the ally see and the third empire doesn't; its label's text field
		// gives it a message and its dismiss removes it. The defend toggle makes a defend request likewise, the ally's own request
		// shows its label to the player, the request toggle hides and shows the labels again, and the turn ends with no error logged.
		[Fact]
		public void AnAllyMakesRequestsThroughThePanelAndTheCursorAndDismissesThem()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue("GameSettings/Game/CompetitorCount", "3");
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				List<string> errors = new List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				MajorEmpire[] majors = client.Game.Empires.OfType<MajorEmpire>().ToArray();
				MajorEmpire player = majors[0], ai = majors[1], third = majors[2];
				DiplomacyTests.MeetEachOther(majors);
				int frames = 0;
				PlayerLoop.Run(() => (player.GetAgency<DepartmentOfForeignAffairs>().HasMetAnyMajorEmpire && Gui.GuiGameWindowService.GameReady) || ++frames > MaximumFrames);
				EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>();
				RequestsListPanel panel = window.RequestsListPanel;
				Assert.False(window.RequestToggle.Enable);
				Assert.False(panel.Visible);

				DiplomacyScreen screen = Gui.GuiService.GetWindow<DiplomacyScreen>();
				ControlBannerToggle diplomacy = Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true).Single(item => item.Screen == screen);
				diplomacy.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				DiplomacyTests.Offer(screen, ai, "ProposeAllianceRelation");
				IAllianceRepositoryService alliances = Services.GetService<IAllianceRepositoryService>();
				PlayerLoop.Run(() => alliances.FindAllianceOf(player) != null || ++frames > MaximumFrames);
				diplomacy.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => !screen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.True(window.RequestToggle.Enable);
				Assert.False(panel.Visible);
				window.RequestToggle.State = true;
				window.SendMessage("OnToggleRequestCb", window.RequestToggle.gameObject);
				PlayerLoop.Run(() => panel.Visible || ++frames > MaximumFrames);
				Assert.True(panel.Visible);

				ICoordinationRequestRepositoryService requests = Services.GetService<ICoordinationRequestRepositoryService>();
				CoordinationRequestLabelsWindow labels = Gui.GuiService.GetWindow<CoordinationRequestLabelsWindow>();
				StarSystemNode target = ai.GetAgency<DepartmentOfTheInterior>().HomeSystemNode;
				CoordinationRequest attack = Request(panel, panel.AttackRequestToggle, "OnToggleAttackCb", target);
				Assert.Equal(CoordinationRequest.CoordinationRequestType.Attack, attack.RequestType);
				Assert.Same(player, attack.OwnerEmpire);
				Assert.True(attack.IsVisible(player));
				Assert.True(attack.IsVisible(ai));
				Assert.False(attack.IsVisible(third));
				CoordinationRequestLabel label = labels.GetCoordinationRequestLabel(attack.GUID);
				Assert.True(label.Visible);
				// The label's text field, typed in and validated, gives the request its message.
				label.SendMessage("OnTextFieldGainFocusCb", null);
				label.TextField.ReplaceInputText("Here");
				label.SendMessage("OnTextFieldValidateCb", null);
				PlayerLoop.Run(() => attack.Message == "Here" || ++frames > MaximumFrames);
				Assert.Equal("Here", attack.Message);
				Assert.Equal("Here", label.TextField.Label.Text);
				// Its dismiss removes it, and its label.
				label.SendMessage("OnDismissCb", null);
				PlayerLoop.Run(() => requests.CoordinationRequestCount == 0 || ++frames > MaximumFrames);
				Assert.Equal(0, requests.CoordinationRequestCount);
				Assert.Null(labels.GetCoordinationRequestLabel(attack.GUID));

				CoordinationRequest defend = Request(panel, panel.DefendRequestToggle, "OnToggleDefendCb", player.GetAgency<DepartmentOfTheInterior>().HomeSystemNode);
				Assert.Equal(CoordinationRequest.CoordinationRequestType.Defend, defend.RequestType);
				Assert.True(labels.GetCoordinationRequestLabel(defend.GUID).Visible);
				// The ally's own request shows its label to the player.
				Assert.Equal(PostOrderResponse.Processed, Definitions.Post(ai.PlayerControllers.Client,
					new OrderCreateCoordinationRequest(ai.Index, CoordinationRequest.CoordinationRequestType.Attack, target.GalaxyPosition, string.Empty), MaximumFrames));
				CoordinationRequest allied = requests.Single(request => request.OwnerEmpire == ai);
				PlayerLoop.RunFrame();
				Assert.True(labels.GetCoordinationRequestLabel(allied.GUID).Visible);
				// The request toggle turned off hides the two requests' labels; turned on again, it shows them, as the overview's layer
				// lets them show, and the attack toggle's tooltip is its own, no failure.
				CoordinationRequestLabel[] both = { labels.GetCoordinationRequestLabel(defend.GUID), labels.GetCoordinationRequestLabel(allied.GUID) };
				foreach (bool state in new[] { false, true })
				{
					window.RequestToggle.State = state;
					window.SendMessage("OnToggleRequestCb", window.RequestToggle.gameObject);
					PlayerLoop.Run(() => both.All(item => item.Visible == state) || ++frames > MaximumFrames);
					Assert.All(both, item => Assert.Equal(state, item.Visible));
				}
				Assert.Equal(Gui.Localize("%CoordinationToolsButtonRequestsAttackTooltip"), panel.AttackRequestToggle.AgeTooltip.Content);
				ResearchTests.EndTurn(client, client.Game.Turn + 1);
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Empty(errors);
			}
		}

		// The panel's toggle switched on turns the cursor into the request cursor, whose click on the node's star system (the mouse on
		// it) makes the request there.
		static CoordinationRequest Request(RequestsListPanel panel, AgeTransform toggleTransform, string callback, StarSystemNode node)
		{
			AgeControlToggle toggle = toggleTransform.GetComponent<AgeControlToggle>();
			toggle.State = true;
			panel.SendMessage(callback, toggle.gameObject);
			int frames = 0;
			Cyrotor.Unity.View.ICursorService cursors = Services.GetService<Cyrotor.Unity.View.ICursorService>();
			PlayerLoop.Run(() => cursors.CurrentCursor is CoordinationRequestCursor || ++frames > MaximumFrames);
			Cyrotor.Unity.View.ICursor cursor = Assert.IsType<CoordinationRequestCursor>(cursors.CurrentCursor);
			GalaxyStarSystemCursorTarget system = Object.FindObjectsOfType<GalaxyStarSystemCursorTarget>().Single(item => item.GalaxyStarSystem.StarSystemNode == node);
			Input.mousePosition = Services.GetService<Cyrotor.Unity.View.ICameraService>().Camera.WorldToScreenPoint(system.transform.position);
			ICoordinationRequestRepositoryService requests = Services.GetService<ICoordinationRequestRepositoryService>();
			int count = requests.CoordinationRequestCount;
			cursor.OnCursorClick(Cyrotor.Unity.Input.Input.MouseButton.Left, new Cyrotor.Unity.View.CursorTarget[] { system });
			PlayerLoop.Run(() => requests.CoordinationRequestCount > count || ++frames > MaximumFrames);
			CoordinationRequest request = requests.Last();
			Assert.True(Vector3.Distance(system.transform.position, request.GalaxyPosition) < 0.01f, system.transform.position + " " + (Vector3)request.GalaxyPosition);
			Assert.False(toggle.State);
			// The request shows on the galaxy as its mapping maps it.
			Assert.Single(Object.FindObjectsOfType<GalaxyCoordinationRequest>(), item => item.CoordinationRequest == request);
			return request;
		}
	}
}
