#region Using directives

using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity;
using UnityEngine;
using System.IO;
using Cyrotor.Unity.Framework;

#endregion

/// <summary>
/// Represents a Mod in the GUI
/// </summary>
public class GuiMod : GuiWrapper
{
	#region Field(s)

	private Texture2D privatePortrait;

	private string privateDescription;
	private string privateAuthor;
	private string privateContentTags;
	private string privateVersion;

// The Constructors

	public GuiMod(RuntimeModule runtimeModule) 
		:base(runtimeModule.Name)
	{
		this.Mod = runtimeModule;
		// Tabs in the description become spaces. The module's description must be non-null here.
		this.privateDescription = this.Mod.Description.Replace("\t", " ");
		// Author, tags and version are captured at construction, so later changes to the module
		// are not reflected.
		this.privateAuthor = this.Mod.Authors != null ? string.Join(", ", this.Mod.Authors) : string.Empty;
		this.privateContentTags = this.Mod.Tags != null ? this.Mod.Tags.ToString() : string.Empty;
		this.privateVersion = this.Mod.Version;
		
		var ModEx = this.Mod as RuntimeModuleEx;
		// Only an extended module can come from the workshop folder. Any other module counts as
		// local, and so does an extended one whose folder is not the workshop folder.
		this.IsLocal = ModEx != null ? ModEx.FolderName != RuntimeManager.Folders.Workshop.Name : true;
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets the RuntimeModule instance that is represented by this GuiMod
	/// </summary>
	public RuntimeModule Mod { get; private set; }

	/// <summary>
	/// Gets the title of this mod
	/// </summary>
	public override string Title
	{
		get
		{
			return this.Mod.Title;
		}

	}

	/// <summary>
	/// Gets the description of this mod
	/// </summary>
	public override string Description
	{
		get
		{
			if (!string.IsNullOrEmpty(this.privateDescription))
			{
				return this.privateDescription;
			}
			return Gui.Localize("%ModdingScreenNoDataAvailableTitle");
		}
	}

	/// <summary>
	/// Gets the RuntimeModuleType of this mod
	/// </summary>
	public RuntimeModuleType Type
	{
		get
		{
			return this.Mod.Type;
		}
	}

	/// <summary>
	/// Gets the localized title of the RuntimeModuleType
	/// </summary>
	public string LocalizedTypeTitle
	{
		get
		{
			// The key is built from the enum member name, e.g. a member named X looks up
			// "%ModTypeXTitle".
			return Gui.Localize("%ModType" + this.Type.ToString() + "Title");
		}
	}

	/// <summary>
	/// Gets the localized description of the RuntimeModuleType
	/// </summary>
	public string LocalizedTypeDescription
	{
		get
		{
			return Gui.Localize("%ModType" + this.Type.ToString() + "Description");
		}
	}

	/// <summary>
	/// Gets the Authors of this mod
	/// </summary>
	public string Author
	{
		get
		{
			if (!string.IsNullOrEmpty(this.privateAuthor))
			{
				return this.privateAuthor;
			}
			return Gui.Localize("%ModdingScreenNoDataAvailableTitle");
		}
	}

	/// <summary>
	/// Gets the Content Tags of this mod
	/// </summary>
	public string ContentTags
	{
		get
		{
			if (!string.IsNullOrEmpty(this.privateContentTags))
			{
				return this.privateContentTags;
			}
			return Gui.Localize("%None");
		}
	}

	/// <summary>
	/// Gets the Home Page of this mod
	/// </summary>
	public string Homepage
	{
		get
		{
			string homepage = this.Mod.Homepage;
			if (!string.IsNullOrEmpty(homepage))
			{
				return homepage;
			}
			return Gui.Localize("%ModdingScreenNoDataAvailableTitle");
		}
	}

	/// <summary>
	/// Gets the release notes of this mod
	/// </summary>
	public string ReleaseNotes
	{
		get
		{
			string releaseNotes = this.Mod.ReleaseNotes;
			if (!string.IsNullOrEmpty(releaseNotes))
			{
				return releaseNotes;
			}
			return Gui.Localize("%ModdingScreenNoDataAvailableTitle");
		}
	}

	/// <summary>
	/// Gets the Version of the mod
	/// </summary>
	public string Version
	{
		get
		{
			if (!string.IsNullOrEmpty(this.privateVersion))
			{
				return this.privateVersion;
			}
			return Gui.Localize("%ModdingScreenNoDataAvailableTitle");
		}
	}

	public string FolderNameTitle
	{
		// Workshop mods show the workshop folder name without localization.
		get { return this.IsLocal ? Gui.Localize("%ModFolderNameLocalTitle") : RuntimeManager.Folders.Workshop.Name; }
	}

	public string FolderNameDescription
	{
		get { return Gui.Localize(this.IsLocal ? "%ModFolderNameLocalDescription" : "%ModFolderNameWorkshopDescription"); }
	}

	public ulong PublishedFileId
	{
		// Returns 0 for modules that are not extended modules.
		get { return (this.Mod as RuntimeModuleEx) != null ? (this.Mod as RuntimeModuleEx).PublishedFileId : 0; }
	}

	/// <summary>
	/// Gets a value indicating if this mod is local
	/// </summary>
	public bool IsLocal { get; private set; }
	#endregion

	#region Method(s)

	/// <summary>
	/// Formats all active mods and returns a joined string
	/// </summary>
	/// <param name="separator">A separator in between the names</param>
	/// <param name="includeVanilla">A value indicating if Vanilla should be included</param>
	/// <returns>The joined mods string</returns>
	public static string FormatActiveMods(string separator, bool includeVanilla)
	{
		string result = string.Empty;
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		// Titles follow the runtime's module order.
		for (int i = 0; i < runtimeService.Runtime.RuntimeModules.Count; i++)
		{
			RuntimeModule runtimeModule = runtimeService.Runtime.RuntimeModules[i];
			if (!includeVanilla && runtimeModule.Name == runtimeService.VanillaModuleName)
			{
				continue;
			}

			result += runtimeModule.Title;
			if (i < runtimeService.Runtime.RuntimeModules.Count - 1)
			{
				result += separator;
			}
		}
		return result;
	}

	public static RuntimeModuleConfigurationState GetModConfigurationState(string[] modNames)
	{
		IRuntimeModuleSubscriptionService modSubscriptionService = Services.GetService<IRuntimeModuleSubscriptionService>();

		string[] outMissing;
		string[] outUnordered;
		
		// The missing and unordered lists are discarded, and only the overall state is returned.
		return modSubscriptionService.GetRuntimeModuleListState(modNames, out outMissing, out outUnordered);
	}


	/// <summary>
	/// Formats a string array of mod names into a list format using the GUI label title
	/// </summary>
	/// <param name="modNames">The mod names.</param>
	/// <param name="includeVanilla">A value indicating if Vanilla should be included</param>
	/// <returns>The composed string</returns>
	public static string FormatRequiredMods(string[] modNames, bool includeVanilla)
	{
		IRuntimeModuleSubscriptionService modSubscriptionService = Services.GetService<IRuntimeModuleSubscriptionService>();
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		IDatabase<RuntimeModule> database = Databases.GetDatabase<RuntimeModule>();

		string[] outMissing;
		string[] outUnordered;
		modSubscriptionService.GetRuntimeModuleListState(modNames, out outMissing, out outUnordered);

		string result = string.Empty;

		// When vanilla is excluded, a list holding only vanilla yields an empty string.
		if (!includeVanilla && modNames.Length == 1 && modNames[0] == runtimeService.VanillaModuleName)
		{
			return result;
		}

		UnityEngine.Color invalidColor = Gui.GetColor("ColorModConfigurationInvalid");
		UnityEngine.Color fixableColor = Gui.GetColor("ColorModConfigurationFixable");
		result = "- ";
		for (int index = 0; index < modNames.Length; index++)
		{
			if (!includeVanilla && modNames[index] == runtimeService.VanillaModuleName)
			{
				continue;
			}
			// Missing or misordered mods use the invalid color. A workshop name has its affix
			// removed so that only the id remains.
			if (outMissing.Contains(modNames[index]) || outUnordered.Contains(modNames[index]))
			{
				if (modNames[index].Contains(RuntimeManager.Folders.Workshop.Affix))
				{
					string modID = modNames[index].Replace(RuntimeManager.Folders.Workshop.Affix, string.Empty);
					result += Gui.ColorizeText(Gui.Localize("%ModMissingWorkshopTitle", modID), invalidColor);
				}
				else
				{
					result += Gui.ColorizeText(Gui.Localize("%ModMissingLocalTitle", modNames[index]), invalidColor);
				}
			}
			else
			{
				RuntimeModule runtimeModule;
				// A mod not found in the database adds no title.
				if (database.TryGetValue(modNames[index], out runtimeModule))
				{
					// Known mods that are not in the current runtime configuration use the fixable
					// color.
					if (runtimeService.Runtime.Configuration.Any(mod => mod.ModuleName == modNames[index]))
					{
						result += runtimeModule.Title;
					}
					else
					{
						result += Gui.ColorizeText(runtimeModule.Title, fixableColor);
					}
				}
			}

			if (index < modNames.Length - 1)
			{
				result += "\n- ";
			}
		}

		return result;
	}

	/// <summary>
	/// Gets the image.
	/// </summary>
	/// <param name="size">The size of the image.</param>
	/// <returns></returns>
	public override Texture2D GetImage(StaticString size)
	{
		// The preview image is read from disk once and then cached. While the file is missing, the
		// check repeats on every call.
		if (this.Mod != null && this.Mod.DirectoryName != null && this.Mod.PreviewImageFile != null && this.privatePortrait == null)
		{
			string path = System.IO.Path.Combine(this.Mod.DirectoryName, this.Mod.PreviewImageFile);
			if (File.Exists(path))
			{
				byte[] data = File.ReadAllBytes(path);
				// The 2x2 size is only a starting size, since LoadImage resizes the texture to the
				// decoded image.
				this.privatePortrait = new Texture2D(2, 2);
				this.privatePortrait.name = this.Mod.Name + "_Portrait";
				this.privatePortrait.LoadImage(data);
			}
		}

		if (privatePortrait != null)
			return privatePortrait;

		return Gui.GetTexture("DefaultMod", size);
	}

	#endregion
}
