/*
 * Event data for EncounterModeChanged, carrying the contender and the mode it switched to.
 */
using System;
public class EncounterContenderModeChangedEventArgs : EventArgs
{
	public EncounterContenderModeChangedEventArgs(EncounterContender contender, EncounterMode mode)
	{
		this.Contender = contender;
		this.Mode = mode;
	}

	public EncounterContender Contender { get; private set; }

	public EncounterMode Mode { get; private set; }
}
