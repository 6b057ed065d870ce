using System;

/// <summary>
/// Raised by a colonized system each time its influence state is applied, changed or not.
/// </summary>
public class StarSystemInfluenceStateChangedEventArgs : EventArgs
{
	public StarSystemInfluenceStateChangedEventArgs(ColonizedStarSystem starSystem, ColonizedStarSystem.ColonizedInfluenceState oldInfluenceState, ColonizedStarSystem.ColonizedInfluenceState influenceState)
	{
		this.StarSystem = starSystem;
		this.OldInfluenceState = oldInfluenceState;
		this.InfluenceState = influenceState;
	}

	public ColonizedStarSystem StarSystem { get; private set; }

	public ColonizedStarSystem.ColonizedInfluenceState OldInfluenceState { get; private set; }

	public ColonizedStarSystem.ColonizedInfluenceState InfluenceState { get; private set; }
}
