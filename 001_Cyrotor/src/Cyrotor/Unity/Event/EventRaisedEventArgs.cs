/*
 * Event arguments that carry a single raised GameEvent to EventRaised handlers.
 */
namespace Cyrotor.Unity.Event
{
	using System;

	public class EventRaisedEventArgs : EventArgs
	{
		public EventRaisedEventArgs(GameEvent gameEvent)
		{
			this.RaisedEvent = gameEvent;
		}

		public GameEvent RaisedEvent { get; private set; }
	}
}
