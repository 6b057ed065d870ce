/*
 * Sets up the application when the type loads and when it starts, and supplies the paths and
 * registry keys that other code reads. The static constructor sets the name, version, database
 * hash algorithm and invariant culture before any instance exists, so calling Touch is enough to
 * run it. Awake checks the graphics device first, then copies command-line switches into
 * Preferences. When ignition completes, old folders under the temp directory are pruned down to
 * the newest ones before the base ignition step runs. The save-directory members all read the same
 * cloud storage registry flag, so the current directory and the search order agree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;

using Application = Cyrotor.Unity.Framework.Application;

/// <summary>
/// Defines the Endless Space 2 application.
/// </summary>
public class EndlessSpace2Application : Application
{
	/// <summary>
	/// Filled on the first read of the CommandLineArguments property and reused after that.
	/// </summary>
	private static Cyrotor.Unity.Framework.CommandLineArguments commandLineArguments;

	#region Constructors
	static EndlessSpace2Application()
	{
		Application.Name = "Endless Space 2";
		Application.Version = new Cyrotor.Unity.Framework.Version { Major = 1, Minor = 2, Build = 4, Revision = 37274, Serial = 5, Label = "GOLD-Public", Accessibility = Accessibility.Public };
		Application.DestroyBootstrapperOnIgnitionComplete = false;
		Databases.HashAlgorithm = MD5.Create();

		// With Public accessibility the switch takes the empty Public branch, so the ID keeps the
		// value assigned here.
		Application.SteamAppID = 0U;
		switch (Application.Version.Accessibility)
		{
			case Accessibility.Private:
				Application.SteamAppID = 0U;
				break;
			case Accessibility.Protected:
				Application.SteamAppID = 0U;
				break;
			case Accessibility.Profile:
			case Accessibility.Automation:
				Application.SteamAppID = 0U;
				break;
			case Accessibility.Public:
				break;
		}
		// Only the thread running the static constructor gets the invariant culture, so number
		// formatting on that thread does not follow the user's locale.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
	}
	public EndlessSpace2Application()
	{
	}

	~EndlessSpace2Application()
	{
	}
	#endregion

	#region Properties
	/// <summary>
	/// Parses Environment.GetCommandLineArgs once, on first access, and returns the cached object
	/// on later reads.
	/// </summary>
	public new static CommandLineArguments CommandLineArguments
	{
		get
		{
			if (EndlessSpace2Application.commandLineArguments == null)
			{
				EndlessSpace2Application.commandLineArguments = new CommandLineArguments();
				string[] commandLineStrings = Environment.GetCommandLineArgs();
				// Interpret takes the field by ref, so it may replace the instance created just
				// above.
				CommandLineArgumentsParser.Interpret(commandLineStrings, ref EndlessSpace2Application.commandLineArguments);
			}
			return EndlessSpace2Application.commandLineArguments as CommandLineArguments;
		}
	}

	public static string DumpFilesDirectory
	{
		get
		{
			return System.IO.Path.Combine(Application.GameDirectory, "Dump Files");
		}
	}

	/// <summary>
	/// Path to the game save directory. The path depends on if the session is running with the remote storage option
	/// of Steam. See <see cref="Application.Registry"/> and <see cref="Registers.SteamCloudRemoteStorage"/>.
	/// </summary>
	public static string CurrentGameSaveDirectory
	{
		get
		{
			// A missing registry value counts as false, which selects local storage.
			bool useRemoteStorage = Application.Registry.GetValue(Registers.SteamCloudRemoteStorage, false);
			if (useRemoteStorage)
			{
				return EndlessSpace2Application.CloudGameSaveDirectory;
			}
			return EndlessSpace2Application.LocalGameSaveDirectory;
		}
	}

	public static string CloudGameSaveDirectory
	{
		get
		{
			// Cloud saves go in a "Cloud" subfolder of the local save folder, so the local
			// directory contains the cloud one.
			return System.IO.Path.Combine(Application.GameSaveDirectory, "Cloud");
		}
	}

	public static string LocalGameSaveDirectory
	{
		get
		{
			return Application.GameSaveDirectory;
		}
	}

	public static string CloudEndGameSummaryDirectory
	{
		get
		{
			return System.IO.Path.Combine(Application.GameDirectory, "End Game Summaries");
		}
	}
	#endregion

	#region Methods

	/// <summary>
	/// This static method has no other purpose than to allow the caller to trigger the static constructor.
	/// </summary>
	public static void Touch()
	{
	}

	/// <summary>
	/// Always yields two entries, the active directory first: cloud then local with the flag on,
	/// local then cloud otherwise. As an iterator, it reads the flag when enumeration starts, not
	/// when the method is called.
	/// </summary>
	public static IEnumerable<string> GetGameSaveDirectories()
	{
		bool steamCloudRemoteStorage = Application.Registry.GetValue(Registers.SteamCloudRemoteStorage, false);
		if (steamCloudRemoteStorage)
		{
			yield return EndlessSpace2Application.CloudGameSaveDirectory;
			yield return EndlessSpace2Application.LocalGameSaveDirectory;
		}
		else
		{
			yield return EndlessSpace2Application.LocalGameSaveDirectory;
			yield return EndlessSpace2Application.CloudGameSaveDirectory;
		}

		yield break;
	}

	protected override void Awake()
	{
		base.Awake();

		// Runs right after the base Awake, ahead of logging and the preference setup.
		this.CheckGraphicDeviceCreationAndQuitIfFailure();

		Cyrotor.Diagnostics.Log(EndlessSpace2Application.CommandLineArguments.ToString());

		Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools = EndlessSpace2Application.CommandLineArguments.EnableModdingTools;
		Cyrotor.Unity.Framework.Application.Preferences.EnableImageDebug = EndlessSpace2Application.CommandLineArguments.EnableImageDebug;
		// Multiplayer is off whenever modding tools are enabled, and on otherwise.
		Cyrotor.Unity.Framework.Application.Preferences.EnableMultiplayer = !EndlessSpace2Application.CommandLineArguments.EnableModdingTools;
	}

	protected override IEnumerator OnApplicationIgnitionComplete()
	{
		try
		{
			// First, we remove previous temporary files folders.
			List<DirectoryInfo> directoryInfos = new List<DirectoryInfo>();

			// Upper bound on kept temp folders; 10 when the registry holds no value.
			int maximumNumberOfTemporaryFilesFolders = Application.Registry.GetValue(Registers.MaximumNumberOfTemporaryFilesFolders, 10);

			string[] directories = System.IO.Directory.GetDirectories(Cyrotor.Unity.Framework.Application.TempDirectory, "*", SearchOption.TopDirectoryOnly);
			// Nothing is examined or deleted unless the top-level folder count already exceeds the
			// limit.
			if (directories.Length > maximumNumberOfTemporaryFilesFolders)
			{
				for (int i = 0; i < directories.Length; i++)
				{
					string directory = directories[i];

					// A folder whose DirectoryInfo cannot be built is skipped, which is why the
					// count is checked again below.
					try
					{
						DirectoryInfo directoryInfo = new DirectoryInfo(directory);
						directoryInfos.Add(directoryInfo);
					}
					catch
					{
					}
				}

				if(directoryInfos.Count > maximumNumberOfTemporaryFilesFolders)
				{
					// Sorting by write time.
					directoryInfos.Sort(delegate(DirectoryInfo l, DirectoryInfo r)
					{
						return r.LastWriteTime.CompareTo(l.LastWriteTime);
					});

					for (int i = maximumNumberOfTemporaryFilesFolders; i < directoryInfos.Count; i++)
					{
						// Deletes recursively; an exception here is rethrown out of the coroutine
						// and the base ignition step below is never reached.
						directoryInfos[i].Delete(true);
					}
				}
			}
		}
		catch
		{
			throw;
		}

		yield return base.OnApplicationIgnitionComplete();
	}

	protected override void OnApplicationQuit()
	{
		base.OnApplicationQuit();
	}

	private void CheckGraphicDeviceCreationAndQuitIfFailure()
	{
		string graphicsDeviceVersion = UnityEngine.SystemInfo.graphicsDeviceVersion;
		// A device version starting with "Direct3D 9.0c" is taken as a failed device creation.
		if (graphicsDeviceVersion.StartsWith("Direct3D 9.0c"))
		{
			Cyrotor.Diagnostics.LogError("Unity failed to initialize the graphic device API and fallback to DirectX9. Aborting...");

			string message = "Endless Space 2 requires an update to start correctly.\nPlease follow this link to the Microsoft website, download and install the update, even if Windows doesn't mention requiring an update: https://www.microsoft.com/en-us/download/details.aspx?id=36805";
			uint flags = 4112U;
			// Shows a native message box titled with the application name; a result of 1 opens the
			// download page, and the application quits whatever the answer.
			int code = User32.MessageBox(new IntPtr(0), message, Name, flags);
			if (code == 1)
			{
				System.Diagnostics.Process.Start("https://www.microsoft.com/en-us/download/details.aspx?id=36805");
			}

			EndlessSpace2Application.Quit();
		}
	}
	#endregion

	#region Nested Types
	public abstract class ES2Preferences
	{
		/// <summary>
		/// Protects the default constructor.
		/// </summary>
		protected ES2Preferences()
		{
		}
	}

	/// <summary>
	/// Key paths for Application.Registry; the last member is a plain string prefix, not a
	/// StaticString key.
	/// </summary>
	public static class Registers
	{
		public static StaticString MaximumNumberOfTemporaryFilesFolders = new StaticString("Settings/MaximumNumberOfTemporaryFilesFolders");

		public static StaticString SteamCloudRemoteStorage = new StaticString("Settings/Steam/CloudRemoteStorage");

		public static StaticString NextLoadingTipNumber = new StaticString("Settings/NextLoadingTipNumber");

		public static StaticString AlphaDisclaimerAcknowledged = new StaticString("Legal/RunOnce/AlphaDisclaimerAcknowledged");
		public static StaticString BetaDisclaimerAcknowledged = new StaticString("Legal/RunOnce/BetaDisclaimerAcknowledged");
		public static StaticString ResourcesExportDisclaimerAcknowledged = new StaticString("Legal/RunOnce/ResourcesExportDisclaimerAcknowledged");

		public static StaticString LastModConfigurationUrl = new StaticString("LastModConfiguration");
		public static StaticString ShowLocalMods = new StaticString("ShowLocalMods");
		public static StaticString ShowWorkshopMods = new StaticString("ShowWorkshopMods");
		public static StaticString JournalShowModdedGames = new StaticString("JournalShowModdedGames");

		public static StaticString LastPlayedFaction = new StaticString("GameSettings/Competitors/Slot0/Faction");
		public static StaticString LastPlayedCompetitorCount = new StaticString("GameSettings/Game/CompetitorCount");
		public static StaticString LastPlayedGameSpeed = new StaticString("GameSettings/Game/GameSpeed");
		public static StaticString LastPlayedGameDifficulty = new StaticString("GameSettings/Game/GameDifficulty");
		public static StaticString LastPlayedGalaxySize = new StaticString("GameSettings/Galaxy/GalaxySize");
		public static StaticString LastPlayedGalaxyShape = new StaticString("GameSettings/Galaxy/GalaxyShape");

		public static string NewDLCNotificationAcknowledgedPrefix = "DLC/NewDLCNotificationAcknowledged";
	}
	#endregion
}
