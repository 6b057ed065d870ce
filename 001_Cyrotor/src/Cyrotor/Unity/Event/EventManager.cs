/*
 * Registers itself as IEventService once base binding finishes, and passes each notified GameEvent
 * to EventRaised subscribers, doing nothing when there are none.
 */
namespace Cyrotor.Unity.Event
{
	using System;
	using System.Collections;

	using Cyrotor.Unity.Framework;

	public class EventManager : Manager, IEventService
	{
		public event EventHandler<EventRaisedEventArgs> EventRaised;

		public override IEnumerator BindServices()
		{
			{
				yield return base.BindServices();

				Services.AddService<IEventService>(this);
			}
		}

		public void Notify(GameEvent gameEvent)
		{
			if (this.EventRaised != null)
			{
				this.EventRaised(this, new EventRaisedEventArgs(gameEvent));
			}
		}

	}
}
