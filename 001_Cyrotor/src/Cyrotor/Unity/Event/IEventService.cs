namespace Cyrotor.Unity.Event
{
	using System;

	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Posts game events to whoever listens: each event notified is raised at once to every
	/// EventRaised subscriber.
	/// </summary>
	public interface IEventService : IService
	{
		event EventHandler<EventRaisedEventArgs> EventRaised;

		void Notify(GameEvent gameEvent);
	}
}
