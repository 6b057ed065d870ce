using System;

/// <summary>
/// Raised by the war repository when a war's force truce changes state.
/// </summary>
public class ForceTruceStateChangedEventArgs : EventArgs
{
	public ForceTruceStateChangedEventArgs(ForceTruce forceTruce)
	{
		this.ForceTruce = forceTruce;
		this.State = forceTruce.CurrentState;
	}

	public ForceTruce ForceTruce { get; private set; }

	public ForceTruce.State State { get; private set; }
}
