/*
 * Event data carrying the Minigame that was updated, set once by the constructor.
 */
#region

using System;

#endregion

public class MinigameUpdatedEventArgs : EventArgs
{
	#region Constructors and Finalizers

	public MinigameUpdatedEventArgs(Minigame minigame)
	{
		this.Minigame = minigame;
	}

	#endregion

	#region Public Properties

	public Minigame Minigame { get; private set; }

	#endregion
}
