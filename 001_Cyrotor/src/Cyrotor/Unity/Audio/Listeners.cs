using System;

namespace Cyrotor.Unity.Audio
{
	/// <summary>
	/// There is one bit per listener, eight in a byte; for example, Listener0 | Listener3 = 9.
	/// </summary>
	[Flags]
	public enum Listeners : byte
	{
		Listener0 = 1,
		Listener1 = 2,
		Listener2 = 4,
		Listener3 = 8,
		Listener4 = 16,
		Listener5 = 32,
		Listener6 = 64,
		Listener7 = 128,
		/// <summary>
		/// The listener of the battle view, which hears the encounter's effects.
		/// </summary>
		Battle = Listener1,
	}
}
