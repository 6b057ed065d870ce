using System;

/// <summary>
/// The AI client state before and after a change, as AIManager raises it.
/// </summary>
public class AIClientStateChangedEventArgs : EventArgs
{
	public AIClientStateChangedEventArgs(AIClientState oldState, AIClientState newState)
	{
		this.OldState = oldState;
		this.NewState = newState;
	}

	public AIClientState OldState { get; private set; }

	public AIClientState NewState { get; private set; }
}
