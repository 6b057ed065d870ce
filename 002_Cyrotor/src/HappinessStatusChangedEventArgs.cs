/*
 * Carries the happiness provider whose status changed; the value is set once at construction.
 */
using System;

public class HappinessStatusChangedEventArgs : EventArgs
{
	public HappinessStatusChangedEventArgs(IHappinessProvider happinessProvider)
	{
		this.HappinessProvider = happinessProvider;
	}

	public IHappinessProvider HappinessProvider { get; private set; }
}
