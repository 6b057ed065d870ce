using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The runtime's modules: the local mods that the modding screen lists, activates and reloads the runtime with, and the
	// state of a module list (a saved game's, a lobby's) against the installed modules.
	[Collection("Unity frame loop")]
	public class ModsTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void AModuleListIsGreenWhenRunningYellowWhenAWorkshopItemIsMissingAndRedWhenALocalModIs()
		{
			using (new Definitions.ProgramRun())
			{
				int frames = 0;
				PlayerLoop.Run(() => Services.GetService<IRuntimeService>()?.Runtime?.FiniteStateMachine.CurrentState is RuntimeState_OutGame || ++frames > MaximumFrames);
				IRuntimeModuleSubscriptionService subscriptions = Services.GetService<IRuntimeModuleSubscriptionService>();
				string[] workshop, local;

				Assert.Equal(RuntimeModuleConfigurationState.Green, subscriptions.GetRuntimeModuleListState(new[] { "Cyrotor" }, out workshop, out local));
				Assert.Equal(RuntimeModuleConfigurationState.Yellow, subscriptions.GetRuntimeModuleListState(new[] { "Cyrotor", "Workshop-42" }, out workshop, out local));
				Assert.Equal(new[] { "Workshop-42" }, workshop);
				Assert.Empty(local);
				Assert.Equal(RuntimeModuleConfigurationState.Red, subscriptions.GetRuntimeModuleListState(new[] { "Cyrotor", "Missing" }, out workshop, out local));
				Assert.Equal(new[] { "Missing" }, local);
				// While Steam is not running nothing can be subscribed to.
				subscriptions.Subscribe(42);
				Assert.False(subscriptions.IsSubscribed(42));
			}
		}
	}
}
