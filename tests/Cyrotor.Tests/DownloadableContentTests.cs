using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The downloadable content service with Steam not running: nothing is owned, so nothing a content holds back is there.
	public class DownloadableContentTests
	{
		[Fact]
		public void APrerequisiteOnAnUnownedContentFailsUntilTheSessionSharesIt()
		{
			var steam = new GameObject("Steam").AddComponent<SteamManager>();
			var manager = new GameObject("DownloadableContents").AddComponent<DownloadableContentManager>();
			try
			{
				Coroutine.StartCoroutine(steam.Ignite()).RunUntilIsFinished();
				Coroutine.StartCoroutine(manager.Ignite()).RunUntilIsFinished();
				IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
				// As a definition file gives it (the loader's part): <DownloadableContentPrerequisite>DLCVaulters</...>.
				var prerequisite = new DownloadableContentPrerequisite();
				typeof(DownloadableContentPrerequisite).GetProperty("PrerequisiteContent").SetValue(prerequisite, "DLCVaulters");

				Assert.Equal(DownloadableContentAccessibility.None, service.GetAccessibility("DLCVaulters"));
				Assert.False(prerequisite.Check(new PrerequisiteContext()));
				// A model that the content holds back gives way to the one it names in its place.
				Assert.True(service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Mapping, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Small_01", out bool allowed, out string replacement));
				Assert.Equal((false, "Prefabs/Game/Weapons/MDL_Wpn_Vaulters_Laser_Small_NoDLC_01"), (allowed, replacement));

				// The lobby marks the content shared when the session's host owns it.
				service.AddAccessibility("DLCVaulters", DownloadableContentAccessibility.Shared);
				Assert.True(prerequisite.Check(new PrerequisiteContext()));
			}
			finally
			{
				Services.RemoveService<IDownloadableContentService>();
				Services.RemoveService<ISteamService>();
				Services.RemoveService<ISteamServerService>();
				Services.RemoveService<ISteamClientService>();
				Services.RemoveService<ISteamMatchMakingService>();
				Object.Destroy(manager.gameObject);
				Object.Destroy(steam.gameObject);
			}
		}
	}
}
