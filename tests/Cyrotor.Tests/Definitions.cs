using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Tests
{
	internal static class Definitions
	{
		// The suite's own user data folder, new for each run of it, which goes as the run ends: the registry, options and saves that
		// one run leaves (stopped, or failed before it put them back) never reach the next one's start.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void UseOwnUserDataFolder()
		{
			string folder = System.IO.Directory.CreateTempSubdirectory("Cyrotor.Tests").FullName;
			UnityEngine.Application.persistentDataPath = folder;
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => System.IO.Directory.Delete(folder, true);
		}

		// Sets what a definition file gives (the loader's part): the property of that name or XML
		// attribute name, on the type that declares it.
		internal static T Assign<T>(T element, string name, object value)
		{
			for (System.Type type = element.GetType(); type != null; type = type.BaseType)
			{
				foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					System.Xml.Serialization.XmlAttributeAttribute attribute = property.GetCustomAttribute<System.Xml.Serialization.XmlAttributeAttribute>();
					if ((property.Name == name || (attribute != null && attribute.AttributeName == name)) && property.SetMethod != null)
					{
						property.SetValue(element, value is string && property.PropertyType == typeof(Cyrotor.StaticString) ? (Cyrotor.StaticString)(string)value : value);
						return element;
					}
				}
			}

			throw new System.ArgumentException(name);
		}

		// The program run from its main scene in the test's process, until the player quits: the scenes unload; the services,
		// databases, GUI service and GUI definition that the run set go, and the user's registry file that its quit saved goes,
		// unless the run keeps it for the next one (a restart).
		internal sealed class ProgramRun : IDisposable
		{
			static readonly Dictionary<Type, IService> services = (Dictionary<Type, IService>)typeof(Services).GetField("services", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			readonly List<Type> servicesBefore = services.Keys.ToList();
			readonly int revision = Databases.CurrentRevision;
			readonly bool highDefinition = AgeUtils.HighDefinition;
			readonly bool keepsSavedRegistry;

			internal ProgramRun(bool keepsSavedRegistry = false)
			{
				this.keepsSavedRegistry = keepsSavedRegistry;
				Host.Scenes.Install();
				// Behind the launch check, what the bootloader does before the scenes: the application's statics, then the user's
				// registry imported (Bootloader.Start) into the registry of a new process, empty.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EndlessSpace2Application).TypeHandle);
				Application.Registry.Clear();
				Application.LoadRegistry();
				// Game time goes on by a fixed step a frame (30 frames a second, as Cyrotor.Unity.Time reads it), so that the frames
				// that a test waits give the game's animations and sequences the same time on a fast machine as on a slow one.
				UnityEngine.Time.captureFramerate = 30;
				UnityEngine.SceneManagement.SceneManager.LoadScene(Host.Scenes.Main);
			}

			// The session's game client, while a game runs.
			internal GameClient Client => (Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session as global::Session)?.GameClient as GameClient;

			// A new single game that starts at once, as the main menu opens it, run to its first turn: its game client. A galaxy seed
			// (not 0) is the one that the new game screen gives the lobby from the command line (--galaxy-seed).
			internal GameClient NewSingleGame(int maximumFrames, int galaxySeed = 0)
			{
				int frames = 0;
				Func<Cyrotor.Unity.Runtime.IRuntimeService> runtime = () => Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
				UnityEngine.PlayerLoop.Run(() => runtime()?.Runtime?.FiniteStateMachine.CurrentState is RuntimeState_OutGame || ++frames > maximumFrames);
				runtime().Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), SessionMode.Single, true);
				if (galaxySeed != 0)
				{
					Func<global::Session> session = () => Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session as global::Session;
					UnityEngine.PlayerLoop.Run(() => session() != null || ++frames > maximumFrames);
					session().SetLobbyData(LobbyData.WorldSettings.GalaxyGenerationSeed, galaxySeed);
				}
				UnityEngine.PlayerLoop.Run(() => this.Client?.CurrentState is GameClientState_Turn_Main || ++frames > maximumFrames);
				return this.Client;
			}

			public void Dispose()
			{
				UnityEngine.Application.Quit();
				UnityEngine.PlayerLoop.RunFrame();
				UnityEngine.Time.captureFramerate = 0;
				if (!this.keepsSavedRegistry)
					System.IO.File.Delete(Application.RegistryPath);
				foreach (Type type in services.Keys.Except(this.servicesBefore).ToList())
					Services.RemoveService(type);
				Databases.RollbackTo(this.revision);
				// The framework GUI's service, which it keeps from its first use (one GUI a program).
				typeof(Cyrotor.Unity.Gui.Gui).GetField("privateGuiService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				AgeUtils.HighDefinition = this.highDefinition;
				// What the program's statics keep of the objects that its quit destroyed (a process's statics go with it): handlers of
				// those objects (the loading window's progress, a log window's messages) and the objects themselves.
				foreach (FieldInfo field in staticFields)
				{
					object value = field.GetValue(null);
					if (value is Delegate handlers)
						field.SetValue(null, Delegate.Combine(handlers.GetInvocationList().Where(handler => !(handler.Target is UnityEngine.Object target) || target).ToArray()));
					else if (value is UnityEngine.Object target && !target)
						field.SetValue(null, null);
				}
			}

			static readonly FieldInfo[] staticFields = new[] { typeof(GameClient).Assembly, typeof(Services).Assembly }.SelectMany(assembly => assembly.GetTypes())
				.Where(type => !type.ContainsGenericParameters).SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(field => !field.IsLiteral && !field.IsInitOnly && (typeof(Delegate).IsAssignableFrom(field.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || field.FieldType.IsInterface)).ToArray();
		}

		// The order posted as the player posts it, run to its result (null: none within the frames).
		internal static PostOrderResponse? Post(PlayerController player, Cyrotor.Unity.Game.Orders.Order order, int maximumFrames)
		{
			PostOrderResponse? response = null;
			player.PostOrder(order, (sender, e) => response = e.Result);
			int frames = 0;
			UnityEngine.PlayerLoop.Run(() => response != null || ++frames > maximumFrames);
			return response;
		}

		// Whether the turn given has begun on the client (its main state); meanwhile the player answers the election window that an
		// election's turn shows as it ends (every three turns): its skip button, then OK in the message box that asks to confirm.
		internal static bool TurnBegun(GameClient client, int turn)
		{
			ElectionModalWindow election = Gui.GuiService.GetWindow<ElectionModalWindow>(false);
			if (election != null && election.Shown)
			{
				MessageBoxWindow box = Gui.GuiService.GetWindow<MessageBoxWindow>(false);
				if (box.Shown)
					box.SendMessage("OnValidateCb");
				else
					election.SkipElectionButton.OnActivateObject.SendMessage(election.SkipElectionButton.OnActivateMethod, election.SkipElectionButton.gameObject);
			}
			return client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main;
		}

		// The program's command line as the application reads it (EndlessSpace2Application.CommandLineArguments), parsed from these
		// arguments; none: parsed again from the process's own.
		internal static void CommandLine(params string[] arguments)
		{
			Cyrotor.Unity.Framework.CommandLineArguments parsed = null;
			// A process parses its command line once: the parser's table of arguments is made anew, for these arguments or for the
			// process's own, which the application parses again.
			typeof(CommandLineArgumentsParser).GetField("argumentDescriptors", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			if (arguments.Length > 0)
			{
				parsed = new global::CommandLineArguments();
				CommandLineArgumentsParser.Interpret(arguments, ref parsed);
			}
			typeof(EndlessSpace2Application).GetField("commandLineArguments", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, parsed);
		}

		// The errors that the program logs while it is listened to and that tell of data that the game lacks: a window in no stack,
		// a score event's definition (its gauge filler), a notification's GUI element (the sound of its tag).
		internal sealed class MissingDataErrors : IDisposable
		{
			static readonly string[] kinds = { "Could not find GuiWindow", "Could not find GaugeFillerDefinition", "from a null gui element", "has a null definition" };
			internal readonly List<string> Errors = new List<string>();

			internal MissingDataErrors() => UnityEngine.Application.logMessageReceived += this.Listen;

			void Listen(string message, string stackTrace, UnityEngine.LogType type)
			{
				if (type == UnityEngine.LogType.Error && kinds.Any(kind => message.Contains(kind)))
					this.Errors.Add(message);
			}

			public void Dispose() => UnityEngine.Application.logMessageReceived -= this.Listen;
		}

		// An empire with the treasury alone, as the empires of a game add their departments.
		internal class TreasuryEmpire : Empire
		{
			public TreasuryEmpire(int index = 0) : base((GameEntityGUID)(1UL + (ulong)index), "Empire" + index, new MajorFaction(), index)
			{
			}

			protected override void CreateAgencies()
			{
				this.AddAgency(new DepartmentOfTheTreasury(this));
			}
		}
	}
}
