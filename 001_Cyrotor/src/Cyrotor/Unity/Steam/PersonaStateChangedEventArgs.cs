/*
 * Event data carrying one Steam PersonaStateChange callback message, set once at construction.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class PersonaStateChangedEventArgs : EventArgs
	{
		public PersonaStateChangedEventArgs(PersonaStateChange message)
		{
			this.Message = message;
		}

		public PersonaStateChange Message { get; private set; }
	}
}
