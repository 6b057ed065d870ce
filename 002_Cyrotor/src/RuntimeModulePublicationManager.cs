using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;

/// <summary>
/// The publication of a local module to Steam's workshop, one task at a time. While Steam is not running nothing can be
/// published: Publish answers so and starts no task.
/// </summary>
public class RuntimeModulePublicationManager : Manager, IRuntimeModulePublicationService
{
	private ISteamUGCService steamUGCService;

	public event EventHandler<RuntimeModulePublicationSubmitedEventArgs> RuntimeModulePublicationSubmited;

	public event EventHandler<RuntimeModulePublicationSubmitionFailedEventArgs> RuntimeModulePublicationSubmitionFailed;

	public event EventHandler<RuntimeModulePublicationProgressEventArgs> RuntimeModulePublicationProgress;

	public IRuntimeModulePublicationTask CurrentRuntimeModulePublicationTask { get; private set; }

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		base.SetLastError(0, "Waiting for service dependencies...");
		yield return base.BindService<ISteamUGCService>(delegate(ISteamUGCService service)
		{
			this.steamUGCService = service;
		});
		Services.AddService<IRuntimeModulePublicationService>(this);
	}

	public bool Publish(RuntimeModuleEx runtimeModule, string changeNotes, RuntimeModulePublicationEventHandler callback = null)
	{
		if (!this.steamUGCService.IsSteamUGCRunning)
		{
			Diagnostics.LogWarning("The runtime module '{0}' can't be published: Steam is not running.", runtimeModule.Name);
		}
		return false;
	}
}
