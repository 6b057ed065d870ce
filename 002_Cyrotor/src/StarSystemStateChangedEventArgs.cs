/*
 * Event data carrying a colonized star system together with its previous and new state.
 */
#region Using Directives

using System;

#endregion

public class StarSystemStateChangedEventArgs : EventArgs
{
	#region Constructors

	/// <summary>
	/// Parameters run old state then new state; swapping them at a call site would invert the
	/// reported change.
	/// </summary>
	public StarSystemStateChangedEventArgs(ColonizedStarSystem colonizedStarSystem, StarSystemState oldState, StarSystemState state)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.State = state;
		this.OldState = oldState;
	}

	#endregion

	#region Public Properties

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public StarSystemState OldState { get; private set; }

	public StarSystemState State { get; private set; }

	#endregion
}
