using System.IO;
using System.Reflection;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The GUI engine as the game's windows use it: a screen under the GUI root, laid out and hit-tested
	// each frame by the AgeManager, with a button whose click reaches its handler by message.
	public class GuiTests
	{
		private class ClickHandler : MonoBehaviour
		{
			public int Clicks;

			private void OnClick(GameObject button)
			{
				this.Clicks++;
			}
		}

		private static AgeTransform Create(string name, Transform parent, params System.Type[] components)
		{
			GameObject gameObject = new GameObject(name);
			if (parent != null)
			{
				gameObject.transform.SetParent(parent);
			}
			AgeTransform ageTransform = gameObject.AddComponent<AgeTransform>();
			foreach (System.Type component in components)
			{
				gameObject.AddComponent(component);
			}
			gameObject.SendMessage("Awake", SendMessageOptions.DontRequireReceiver);
			return ageTransform;
		}

		// A screen with a button at (100, 200), 80 by 30 pixels, and the GUI root initialised.
		private static AgeManager CreateGui(out AgeControlButton button, out ClickHandler handler)
		{
			AgeTransform root = Create("Screen", null, typeof(AgeScreen));
			AgeTransform buttonTransform = Create("Button", root.transform, typeof(AgeControlButton));
			buttonTransform.X = 100f;
			buttonTransform.Y = 200f;
			buttonTransform.Width = 80f;
			buttonTransform.Height = 30f;
			handler = new GameObject("Handler").AddComponent<ClickHandler>();
			button = buttonTransform.GetComponent<AgeControlButton>();
			button.OnActivateObject = handler.gameObject;
			button.OnActivateMethod = "OnClick";
			AgeManager manager = new GameObject("AgeManager").AddComponent<AgeManager>();
			manager.Init();
			return manager;
		}

		// One frame of the GUI with the cursor at the given point, origin at the top left.
		private static void Frame(AgeManager manager, float x, float y)
		{
			Input.mousePosition = new Vector3(x, Screen.height - y, 0f);
			manager.gameObject.SendMessage("Update");
		}

		private static void Click(AgeManager manager)
		{
			AgeMouseEventData mouseEventData = new AgeMouseEventData { MouseButtonIndex = 0, Cursor = manager.Cursor };
			manager.ActiveControl.MouseDown(mouseEventData);
			manager.ActiveControl.MouseUp(mouseEventData);
		}

		[Fact]
		public void ButtonClickReachesItsHandler()
		{
			AgeControlButton button;
			ClickHandler handler;
			AgeManager manager = CreateGui(out button, out handler);

			Frame(manager, 120f, 210f);
			Assert.Same(button, manager.ActiveControl);
			Click(manager);

			Assert.Equal(1, handler.Clicks);
			Object.Destroy(manager.gameObject);
		}

		[Fact]
		public void DisabledOrHiddenTransformTakesNoInput()
		{
			AgeControlButton button;
			ClickHandler handler;
			AgeManager manager = CreateGui(out button, out handler);

			button.AgeTransform.Enable = false;
			Frame(manager, 120f, 210f);
			Assert.Null(manager.ActiveControl);

			button.AgeTransform.Enable = true;
			button.AgeTransform.Parent.Visible = false;
			Frame(manager, 120f, 210f);
			Assert.Null(manager.ActiveControl);
			Object.Destroy(manager.gameObject);
		}

		// The GUI service as the game's screens go through it: when it loads, each stack that a GuiWindowsStackDefinition
		// names creates the windows it lists from their prefabs; a window shows and hides only through the service, and
		// showing a window of an exclusive stack hides the others.
		[Fact]
		public void TheGuiServiceShowsAndHidesTheWindowsThatItsStacksList()
		{
			string directory = Directory.CreateTempSubdirectory().FullName;
			int revision = Databases.CurrentRevision;
			GameObject gui = new GameObject("GuiManager");
			try
			{
				string path = System.IO.Path.Combine(directory, "GuiWindowsStackDefinitions.xml");
				File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Datatable><GuiWindowsStackDefinition Name=\"Screens\">"
					+ "<Window PrefabPath=\"Tests/Gui/FirstScreen\" OutGame=\"true\"/><Window PrefabPath=\"Tests/Gui/SecondScreen\" OutGame=\"true\"/>"
					+ "</GuiWindowsStackDefinition></Datatable>");
				Assert.True(Databases.LoadDatabase(typeof(GuiWindowsStackDefinition), path, null, null));
				Databases.Commit();
				UnityEngine.Resources.Register("Tests/Gui/FirstScreen", () => Create("FirstScreen", null, typeof(Cyrotor.Unity.Gui.GuiWindow)).gameObject);
				UnityEngine.Resources.Register("Tests/Gui/SecondScreen", () => Create("SecondScreen", null, typeof(Cyrotor.Unity.Gui.GuiWindow)).gameObject);

				Cyrotor.Unity.Gui.GuiManager manager = gui.AddComponent<Cyrotor.Unity.Gui.GuiManager>();
				Create("AgeManager", gui.transform, typeof(AgeManager));
				Create("Screens", gui.transform, typeof(AgeScreen), typeof(GuiWindowsStackExclusive));
				Services.AddService<Cyrotor.Unity.Gui.IGuiService>(manager);
				manager.StartCoroutine(manager.Load());
				int frames = 0;
				PlayerLoop.Run(() => manager.GuiWindowsLoaded || ++frames > 100);
				Assert.True(manager.GuiWindowsLoaded);

				Cyrotor.Unity.Gui.GuiWindow first = manager.GetWindow("FirstScreen");
				Cyrotor.Unity.Gui.GuiWindow second = manager.GetWindow("SecondScreen");
				Assert.False(first.Visible);
				Assert.Throws<Cyrotor.Diagnostics.Exception>(() => first.Show(true));

				manager.ShowWindow("FirstScreen", true);
				Assert.True(first.Visible);
				manager.ShowWindow("SecondScreen", true);
				Assert.True(second.Visible);
				Assert.False(first.Visible);

				manager.HideWindow("SecondScreen", true);
				Assert.False(second.Visible);
			}
			finally
			{
				Services.RemoveService<Cyrotor.Unity.Gui.IGuiService>();
				Object.Destroy(gui);
				AgeManager.AutoInit = true;
				Databases.RollbackTo(revision);
				Directory.Delete(directory, true);
			}
		}

		// A button of the game's GUI posts its order through the player's controller: the military screen's manpower side
		// panel enrolls for its empire, and the order goes out of the game client's message box to the server.
		[Fact]
		public void TheEnrollButtonPostsAnEnrollOrderForTheInspectedEmpire()
		{
			SteamManager steam = new GameObject("Steam").AddComponent<SteamManager>();
			Coroutine.StartCoroutine(steam.Ignite()).RunUntilIsFinished();
			Services.AddService<IEndTurnService>(new GameObject("EndTurn").AddComponent<EndTurnManager>());
			GameClient client = new GameClient(new global::Session());
			try
			{
				MessageBox server = new MessageBox(new SteamNetworkingProxy(SteamAPI.SteamGameServerNetworking, true));
				// The client's message box is joined to the server's by pipe once it is made, as a hosted game joins them.
				((IGameInterface)client).StateChange += (sender, e) => client.MessageBox?.Connect(SteamID.Zero, server.MessagePipe);
				client.Update();

				MajorEmpire empire = new MajorEmpire((GameEntityGUID)1UL, "Empire", new MajorFaction(), 0) { Index = 2 };
				global::PlayerController player = new global::PlayerController(client) { PlayerID = "Player", Empire = empire };
				empire.PlayerControllers.Client = player;
				AgeControlButton button;
				ClickHandler handler;
				AgeManager manager = CreateGui(out button, out handler);
				MilitaryManPowerSidePanel panel = handler.gameObject.AddComponent<MilitaryManPowerSidePanel>();
				panel.InspectedEmpire = empire;
				button.OnActivateMethod = "OnEnrollButtonClickCb";
				Frame(manager, 120f, 210f);
				Click(manager);
				Object.Destroy(manager.gameObject);
				Object.Destroy(panel.gameObject);

				IMessage message;
				SteamID remote;
				GameClientPostOrderMessage posted = null;
				while (posted == null && server.TryReceiveMessage(out message, out remote))
				{
					posted = message as GameClientPostOrderMessage;
				}
				Assert.Equal(2, Assert.IsType<OrderEnroll>(posted.Order).EmpireIndex);
			}
			finally
			{
				client.Dispose();
				Services.RemoveService<IEndTurnService>();
				Services.RemoveService<ISteamService>();
				Services.RemoveService<ISteamServerService>();
				Services.RemoveService<ISteamClientService>();
				Services.RemoveService<ISteamMatchMakingService>();
			}
		}

		[Fact]
		public void ChildFollowsItsParentsAnchors()
		{
			AgeTransform root = Create("Root", null);
			AgeTransform panel = Create("Panel", root.transform);
			panel.AttachLeft = true;
			panel.AttachRight = true;
			panel.PercentLeft = 10f;
			panel.PercentRight = 90f;
			AgeTransform item = Create("Item", panel.transform);
			item.Width = 50f;
			item.AttachRight = true;
			item.PixelMarginRight = 10f;

			root.UpdateHierarchy(new Rect(0f, 0f, 1000f, 500f));
			Assert.Equal(800f, panel.Width);
			Assert.Equal(740f, item.X);

			root.UpdateHierarchy(new Rect(0f, 0f, 2000f, 500f));
			Assert.Equal(1600f, panel.Width);
			Assert.Equal(1540f, item.X);
			Assert.Equal(1740f, item.GetGlobalPosition().x);
		}

		// A curved label's mesh is drawn in the mode of its font: a distance-field one, then a regular one.
		[Fact]
		public void CurvedLabelMeshFollowsItsFontsRenderingMode()
		{
			AgePrimitiveCurvedLabel label = Create("Label", null, typeof(AgePrimitiveCurvedLabel)).GetComponent<AgePrimitiveCurvedLabel>();
			MethodInfo computeMesh = typeof(AgePrimitiveCurvedLabel).GetMethod("ComputeMesh", BindingFlags.Instance | BindingFlags.NonPublic);
			FieldInfo meshInfo = typeof(AgePrimitiveMesh).GetField("meshInfo", BindingFlags.Instance | BindingFlags.NonPublic);
			AgeFont distanceFieldFont = ScriptableObject.CreateInstance<AgeFont>();
			distanceFieldFont.DistanceField = true;

			label.Font = distanceFieldFont;
			computeMesh.Invoke(label, null);
			Assert.Equal(AgeMeshInfo.MeshRenderingMode.DistanceField, ((AgeMeshInfo)meshInfo.GetValue(label)).RenderingMode);
			label.Font = ScriptableObject.CreateInstance<AgeFont>();
			computeMesh.Invoke(label, null);
			Assert.Equal(AgeMeshInfo.MeshRenderingMode.Standard, ((AgeMeshInfo)meshInfo.GetValue(label)).RenderingMode);
			Object.Destroy(label.gameObject);
		}

		// A blur is found by the name that its serialized data gives it.
		[Fact]
		public void TheBlurManagerFindsABlurByItsName()
		{
			GameObject gameObject = new GameObject("GuiBlurManager");
			gameObject.SetActive(false);
			GuiBlurManager manager = gameObject.AddComponent<GuiBlurManager>();
			typeof(GuiBlurManager).GetField("blurData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, new[] { new GuiBlur.BlurData { Name = "Background" }, new GuiBlur.BlurData { Name = "Panel" } });
			typeof(GuiBlurManager).GetMethod("BuildBlurList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);

			Assert.Equal(1, manager.GetBlurIndex("Panel"));
			Object.Destroy(gameObject);
		}

		// A compressed texture's logged size counts 8 bytes a 4x4 block in DXT1 and 16 in DXT5.
		[Fact]
		public void TheResourceLogCountsACompressedTexturesBlocksAtTheirSize()
		{
			StringWriter writer = new StringWriter();
			LogResourceHelper.LogTexture2D(writer, new object[] { new Texture2D(8, 8, TextureFormat.DXT1, false), new Texture2D(8, 8, TextureFormat.DXT5, false) }, false, null, null);

			string[] lines = writer.ToString().Split(new[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
			Assert.Contains(";DXT1;32;", lines[0]);
			Assert.Contains(";DXT5;64;", lines[1]);
		}

		// A value field tells its completion once, when its animation to a new value ends, and not at each frame or redraw.
		[Fact]
		public void ValueFieldTellsItsCompletionOnceWhenItsAnimationEnds()
		{
			GuiValueField field = Create("Field", null, typeof(GuiValueField)).GetComponent<GuiValueField>();
			int completions = 0;
			field.OnAnimationCompleted += () => completions++;
			field.Duration = 0.1f;
			Time.captureFramerate = 30;
			try
			{
				field.SetValueAndDelta(100f, 5f);
				int frames = 0;
				PlayerLoop.Run(() => !field.AnimationInProgress || ++frames > 100);
				Assert.Equal("100", field.Label.Text);
				field.SetValueAndDelta(100f, 5f);
				Assert.Equal(1, completions);
			}
			finally
			{
				Time.captureFramerate = 0;
				Object.Destroy(field.gameObject);
			}
		}

		// A wrecked mothership whose reclaim has not begun shows the reclaim's plain description.
		[Fact]
		public void AWreckedMothershipNotYetReclaimedShowsThePlainDescription()
		{
			int revision = Databases.CurrentRevision;
			AgeLocalizer localizer = AgeLocalizer.Instance;
			try
			{
				AgeLocalizer.Instance = new AgeLocalizer();
				IDatabase<GuiElement> elements = Databases.GetDatabase<GuiElement>(true);
				elements.Add(Definitions.Assign(new GuiElement { Description = "Reclaim the wreck" }, "Name", "ReclaimMothershipFleetAction"));
				elements.Add(Definitions.Assign(new GuiElement { Description = "The wreck is being reclaimed" }, "Name", "OnGoingReclaimMothershipFleetAction"));
				Databases.Commit();
				ReclaimMothershipFleetActionDefinition definition = Definitions.Assign(new ReclaimMothershipFleetActionDefinition(), "Name", "ReclaimMothershipFleetAction");
				Mothership mothership = (Mothership)System.Activator.CreateInstance(typeof(Mothership), true);

				Assert.Equal("Reclaim the wreck", new GuiWreckedMothership(definition, mothership, null).Description);
			}
			finally
			{
				AgeLocalizer.Instance = localizer;
				Databases.RollbackTo(revision);
			}
		}

		// A quest whose GUI element is missing has no GUI element for its current step, as its other texts fall back.
		[Fact]
		public void AQuestWithoutItsGuiElementHasNoCurrentStepGuiElement()
		{
			QuestStepDefinition step = Definitions.Assign(new QuestStepDefinition { ObjectiveSets = new QuestObjectiveSetDefinition[0] }, "Name", "Step");
			QuestDefinition definition = Definitions.Assign(new QuestDefinition { Steps = new[] { step } }, "Name", "QuestWithoutGuiElement");
			Quest quest = new Quest((GameEntityGUID)100UL, definition, "QuestWithoutGuiElement", 1UL, (GameEntityGUID)0UL);
			quest.StepHistory.Add(step.Name);

			Assert.Null(new GuiQuest(quest).CurrentStepGuiElement);
		}

		// At an upscale factor, a meta modifier's pixel anchors are scaled and its percent anchors kept.
		[Fact]
		public void AMetaModifierKeepsItsPercentAnchorsAtAnUpscale()
		{
			bool highDefinition = AgeUtils.HighDefinition;
			AgeUtils.DefinitionMode mode = AgeUtils.CurrentDefinitionMode;
			GameObject label = new GameObject("Label");
			try
			{
				AgeUtils.HighDefinition = true;
				AgeUtils.CurrentDefinitionMode = AgeUtils.DefinitionMode.Hd;
				label.SetActive(false);
				label.AddComponent<AgeTransform>();
				AgeModifierAnchor anchor = label.AddComponent<AgeModifierAnchor>();
				anchor.AnimateLeft = true;
				anchor.AnimateLeftMargin = true;
				LabelMetaModifier modifier = label.AddComponent<LabelMetaModifier>();
				modifier.TargetAnchorsLeftPercent = new System.Collections.Generic.List<float> { 12.5f };
				modifier.TargetAnchorsLeftMargin = new System.Collections.Generic.List<float> { 5f };
				label.SetActive(true);

				Assert.Equal(12.5f, modifier.TargetAnchorsLeftPercent[0]);
				Assert.Equal(10f, modifier.TargetAnchorsLeftMargin[0]);
			}
			finally
			{
				AgeUtils.HighDefinition = highDefinition;
				AgeUtils.CurrentDefinitionMode = mode;
				Object.Destroy(label);
			}
		}
	}
}
