/*
 * Reports a change in the number of unlocked deck slots as the count before and the count after.
 */
using System;

public class EncounterPlayDeckUnlockedSlotsCountChangedEventArgs : EventArgs
{
	public EncounterPlayDeckUnlockedSlotsCountChangedEventArgs(int oldCount, int newCount)
	{
		this.OldCount = oldCount;
		this.NewCount = newCount;
	}

	public int OldCount { get; private set; }
	public int NewCount { get; private set; }
}
