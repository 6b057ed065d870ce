/*
 * Event data that carries an election processing state, which is fixed when the object is
 * constructed.
 */
using System;


public class ElectionProcessingStateChangeEventArgs : EventArgs
{
	public ElectionProcessingStateChangeEventArgs(Election.ElectionProcessingState currentState)
	{
		this.CurrentState = currentState;
	}

	public Election.ElectionProcessingState CurrentState { get; private set; }
}
