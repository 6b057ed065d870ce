namespace Cyrotor.Unity.Prism
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using Cyrotor.Serialization;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Stand-in for the analytics client: an ad-like service that is not rebuilt. It keeps the
	/// events by identifier and fills them as the real client would, but sends nothing: a send
	/// completes at once, as with no server, and the callback hears the identifiers it was given.
	/// </summary>
	public class PrismManager : Manager, IPrismService, ISerializable
	{
		protected Dictionary<string, PrismEvent> events = new Dictionary<string, PrismEvent>();

		/// <summary>
		/// Cleared when the application quits, so nothing more is queued.
		/// </summary>
		protected bool isSendingEvents = true;

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			this.InitializeEvents();
			Services.AddService<IPrismService>(this);
		}

		public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}

		/// <summary>
		/// Keeps a new event under the identifier, or under a new unique one when it is null.
		/// </summary>
		protected T Instantiate<T>(string identifier) where T : PrismEvent, new()
		{
			T prismEvent = new T();
			prismEvent.PrismManagerIdentifier = identifier ?? Guid.NewGuid().ToString();
			this.events[prismEvent.PrismManagerIdentifier] = prismEvent;
			return prismEvent;
		}

		protected T GetEvent<T>(string identifier) where T : PrismEvent, new()
		{
			PrismEvent prismEvent;
			if (identifier != null && this.events.TryGetValue(identifier, out prismEvent))
			{
				return prismEvent as T;
			}

			return this.Instantiate<T>(identifier);
		}

		protected virtual void InitializeEvents()
		{
			this.Instantiate<PrismDorbetorGameSessionEndEvent>(PrismDorbetorGameSessionEndEvent.Name);
		}

		protected void SendEvent(string identifier, bool asynchronous, Action<string[]> callback)
		{
			this.SendEvents(new[] { identifier }, asynchronous, callback);
		}

		protected void SendEvents(string[] identifiers, bool asynchronous, Action<string[]> callback)
		{
			if (!this.isSendingEvents)
			{
				return;
			}

			if (asynchronous)
			{
				this.StartCoroutine(this.SendEventsCoroutine(identifiers, callback));
			}
			else
			{
				this.SendEventSynchrone(identifiers, callback);
			}
		}

		protected void SendEventSynchrone(string identifier, bool asynchronous, Action<string[]> callback)
		{
			this.SendEventSynchrone(new[] { identifier }, callback);
		}

		protected virtual void OnApplicationQuit()
		{
			this.StopAllCoroutines();
			this.isSendingEvents = false;
			this.SendEventSynchrone(PrismDorbetorGameSessionEndEvent.Name, false, null);
		}

		private void SendEventSynchrone(string[] identifiers, Action<string[]> callback)
		{
			IEnumerator coroutine = this.SendEventsCoroutine(identifiers, callback);
			while (coroutine.MoveNext())
			{
			}
		}

		private IEnumerator SendEventsCoroutine(string[] identifiers, Action<string[]> callback)
		{
			foreach (string identifier in identifiers)
			{
				PrismEvent prismEvent;
				if (identifier != null && this.events.TryGetValue(identifier, out prismEvent))
				{
					IEnumerator fill = prismEvent.FillCoroutine();
					while (fill.MoveNext())
					{
						yield return fill.Current;
					}

					if (prismEvent.DestroyAfterSending)
					{
						this.events.Remove(identifier);
					}
				}
			}

			if (callback != null)
			{
				callback(identifiers);
			}
		}
	}
}
