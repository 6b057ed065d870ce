/*
 * Carries one ActiveGovernment, set at construction and read-only afterward.
 */
using System;

public class GovernmentChangeEventArgs : EventArgs
{
	public GovernmentChangeEventArgs(ActiveGovernment activeGovernment)
	{
		this.ActiveGovernment = activeGovernment;
	}

	public ActiveGovernment ActiveGovernment { get; private set; }
}
