/*
 * Carries an affinity and its new population count for a count-change notification.
 */
using System;
using Cyrotor;

public class PopulationCountChangeEventArgs : EventArgs
{
	public PopulationCountChangeEventArgs(StaticString affinity, int newCount)
	{
		this.Affinity = affinity;
		this.NewCount = newCount;
	}

	public StaticString Affinity { get; private set; }

	public int NewCount { get; private set; }
}
