/*
 * Declares the game's command-line switches as properties. Each CommandLineArgument attribute ties
 * a switch name, and optionally an argument type, to the property that receives its value, and the
 * framework base class fills them in.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CommandLineArguments : Cyrotor.Unity.Framework.CommandLineArguments {
	public CommandLineArguments() {
	}

	[CommandLineArgument("+connect_lobby", CommandLineArgumentType.Singleton)]
	public ulong ConnectLobby {
		get;
		set;
	}

	/// <summary>
	/// The seed can be given by either the short "-s" switch or "--galaxy-seed"; both write to the
	/// same property.
	/// </summary>
	[CommandLineArgument("-s", CommandLineArgumentType.Singleton)]
	[CommandLineArgument("--galaxy-seed", CommandLineArgumentType.Required)]
	public int GalaxyGenerationSeed {
		get;
		set;
	}

	[CommandLineArgument("--execute-test", CommandLineArgumentType.Required)]
	public string ExecuteTest {
		get;
		set;
	}

	[CommandLineArgument("--debug-ui")]
	public bool DebugUI {
		get;
		set;
	}

	[CommandLineArgument("--gui-compatibility", CommandLineArgumentType.Required)]
	public string GuiCompatibility {
		get;
		set;
	}

	[CommandLineArgument("--disable-ai")]
	public bool DisableAI {
		get;
		set;
	}

	/// <summary>
	/// Has no value of its own: reads and writes go straight to the application preferences, so
	/// passing the switch changes the stored preference.
	/// </summary>
	[CommandLineArgument("--disable-diagnostics")]
	public bool DisableDiagnostics {
		get {
			return Cyrotor.Unity.Framework.Application.Preferences.DisableDiagnostics;
		}

		set {
			Cyrotor.Unity.Framework.Application.Preferences.DisableDiagnostics = value;
		}
	}

	[CommandLineArgument("-novideo")]
	public bool NoVideo {
		get;
		set;
	}

	[CommandLineArgument("--enablemoddingtools")]
	public bool EnableModdingTools {
		get;
		set;
	}

	[CommandLineArgument("--enableimagedebug")]
	public bool EnableImageDebug {
		get;
		set;
	}

	[CommandLineArgument("--use-xml-save")]
	public bool UseXmlSave {
		get;
		set;
	}

	[CommandLineArgument("+load_game", CommandLineArgumentType.Singleton)]
	public string LoadGame {
		get;
		set;
	}

	/// <summary>
	/// Summarises only five of the switches; the rest are left out of the text.
	/// </summary>
	public override string ToString() {
		return string.Format(
				"ConnectLobby: {0}, GalaxyGenerationSeed: {1}, DebugUI: {2}, GuiCompatibility: {3}, NoVideo: {4}",
				this.ConnectLobby,
				this.GalaxyGenerationSeed,
				this.DebugUI,
				this.GuiCompatibility,
				this.NoVideo);
	}
}
