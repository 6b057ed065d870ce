/*
 * Creates an EventManager and runs its Ignite coroutine to the end, which registers it as the
 * IEventService; an event passed to Notify must then reach an EventRaised handler exactly once.
 * The service is removed in finally, so no later test finds this one.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The event service that the game's event manager registers: what is posted reaches the handlers.
	public class EventServiceTests
	{
		[Fact]
		public void AnEventPostedReachesTheRegisteredHandler()
		{
			var manager = new GameObject("Events").AddComponent<global::EventManager>();
			Coroutine.StartCoroutine(manager.Ignite()).RunUntilIsFinished();
			try
			{
				IEventService eventService = Services.GetService<IEventService>();
				Assert.Same(manager, eventService);

				var received = new List<GameEvent>();
				eventService.EventRaised += (sender, e) => received.Add(e.RaisedEvent);
				var posted = new GameEvent("turn", 3);
				eventService.Notify(posted);

				Assert.Equal(new[] { posted }, received);
			}
			finally
			{
				Services.RemoveService<IEventService>();
			}
		}
	}
}
