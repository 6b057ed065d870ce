using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;

/// <summary>
/// The runtime modules' subscriptions: the workshop items the player subscribes to through Steam, which download until
/// their module is installed (a module named after the workshop folder's affix and the item's id), and the state of a
/// list of modules (a saved game's, a lobby's) against the installed modules and the running configuration. While Steam
/// is not running the workshop holds nothing: no item is subscribed and the installed modules are the local ones.
/// </summary>
public class RuntimeModuleSubscriptionManager : Manager, IRuntimeModuleSubscriptionService
{
	private readonly List<ulong> subscriptions = new List<ulong>();

	private IRuntimeService runtimeService;

	private ISteamUGCService steamUGCService;

	public event EventHandler<ItemDownloadProgressEventArgs> ItemDownloadProgress;

	/// <summary>
	/// The subscribed items that are not installed yet.
	/// </summary>
	public ReadOnlyCollection<ulong> Downloads
	{
		get
		{
			return this.subscriptions.Where(publishedFileId => !this.IsInstalled(publishedFileId)).ToList().AsReadOnly();
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		base.SetLastError(0, "Waiting for service dependencies...");
		yield return base.BindService<IRuntimeService>(delegate(IRuntimeService service)
		{
			this.runtimeService = service;
		});
		yield return base.BindService<ISteamUGCService>(delegate(ISteamUGCService service)
		{
			this.steamUGCService = service;
		});
		Services.AddService<IRuntimeModuleSubscriptionService>(this);
	}

	/// <summary>
	/// Green when the list is the running configuration; Yellow when it can be made so (its modules are installed, or the
	/// missing ones are workshop items to subscribe to); Red when a module that is not a workshop item is missing or the
	/// list is no valid configuration.
	/// </summary>
	public RuntimeModuleConfigurationState GetRuntimeModuleListState(IEnumerable<string> runtimeModuleIds, out string[] missingWorkshopItems, out string[] missingNonWorkshopItems)
	{
		IDatabase<RuntimeModule> database = Databases.GetDatabase<RuntimeModule>(true);
		string[] names = runtimeModuleIds.ToArray();
		string[] missingItems = names.Where(name => !database.ContainsKey(name)).ToArray();
		missingWorkshopItems = missingItems.Where(name => name.StartsWith(RuntimeManager.Folders.Workshop.Affix)).ToArray();
		missingNonWorkshopItems = missingItems.Except(missingWorkshopItems).ToArray();
		if (missingNonWorkshopItems.Length > 0)
		{
			return RuntimeModuleConfigurationState.Red;
		}
		if (missingWorkshopItems.Length > 0)
		{
			return RuntimeModuleConfigurationState.RequiresWorkhopSubscription;
		}
		string message;
		if (!Cyrotor.Unity.Runtime.Runtime.CheckRuntimeConfiguration(names.Select(name => new RuntimeModuleConfiguration(name)).ToArray(), out message))
		{
			return RuntimeModuleConfigurationState.Invalid;
		}
		Cyrotor.Unity.Runtime.Runtime runtime = this.runtimeService.Runtime;
		bool running = runtime != null && runtime.Configuration.Select(configuration => configuration.ModuleName.ToString()).SequenceEqual(names);
		return running ? RuntimeModuleConfigurationState.Green : RuntimeModuleConfigurationState.Yellow;
	}

	public bool IsInstalled(ulong publishedFileId)
	{
		return Databases.GetDatabase<RuntimeModule>(true).ContainsKey(RuntimeManager.Folders.Workshop.Affix + publishedFileId);
	}

	public bool IsSubscribed(ulong publishedFileId)
	{
		return this.subscriptions.Contains(publishedFileId);
	}

	public bool IsDownloading(ulong publishedFileId)
	{
		return this.IsSubscribed(publishedFileId) && !this.IsInstalled(publishedFileId);
	}

	public void Subscribe(ulong publishedFileId)
	{
		if (!this.steamUGCService.IsSteamUGCRunning)
		{
			Diagnostics.LogWarning("The workshop item {0} cannot be subscribed to: Steam is not running.", publishedFileId);
			return;
		}
		SteamAPI.SteamUGC.SubscribeItem(publishedFileId);
		if (!this.subscriptions.Contains(publishedFileId))
		{
			this.subscriptions.Add(publishedFileId);
		}
	}

	public void Unsubscribe(ulong publishedFileId)
	{
		if (this.steamUGCService.IsSteamUGCRunning)
		{
			SteamAPI.SteamUGC.UnsubscribeItem(publishedFileId);
		}
		this.subscriptions.Remove(publishedFileId);
	}
}
