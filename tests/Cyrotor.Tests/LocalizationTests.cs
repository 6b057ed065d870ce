/*
 * Installs the scenes, ignites the Steam manager and then the localization manager, and checks the
 * localization service that the latter registers. A key that starts with % is answered from the
 * english files. An unknown key gives the default passed in, or an empty string when none is
 * passed. Text without % comes back as given, even when a default is passed. The finally block
 * removes every service the two managers registered and rolls the databases back to the revision
 * taken at the start.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Steam;
using Host;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The game's localization manager as the main scene holds it: it loads the language's files from the game folder.
	public class LocalizationTests
	{
		[Fact]
		public void AKeyIsAnsweredFromTheLanguageFileAndAMissingKeyWithTheDefault()
		{
			Scenes.Install();
			// This is the revision the finally block returns to, which drops whatever the managers
			// loaded into the databases.
			int revision = Databases.CurrentRevision;
			var steam = new GameObject("Steam").AddComponent<SteamManager>();
			var localization = new GameObject("Localization").AddComponent<global::LocalizationManager>();
			try
			{
				Coroutine.StartCoroutine(steam.Ignite()).RunUntilIsFinished();
				Coroutine.StartCoroutine(localization.Ignite()).RunUntilIsFinished();
				ILocalizationService service = Services.GetService<ILocalizationService>();

				// The service is the manager component itself, not a separate object.
				Assert.Same(localization, service);
				Assert.Equal("english", service.CurrentLanguage);
				Assert.Equal("Main menu", service.Localize("%MainMenuScreenTitle"));
				Assert.Equal(("Title", string.Empty), (service.Localize("%NoSuchKey", "Title"), service.Localize("%NoSuchKey")));
				Assert.Equal("Not a key", service.Localize("Not a key", "Title"));
			}
			finally
			{
				Services.RemoveService<ILocalizationService>();
				Services.RemoveService<ISteamService>();
				Services.RemoveService<ISteamServerService>();
				Services.RemoveService<ISteamClientService>();
				Services.RemoveService<ISteamMatchMakingService>();
				Databases.RollbackTo(revision);
				Object.Destroy(localization.gameObject);
				Object.Destroy(steam.gameObject);
			}
		}
	}
}
