/*
 * Carries an aspiration and its status after a change; PopulationActiveAspiration raises it
 * through StatusChanged.
 */
using System;

public class PopulationActiveAspirationStatusChangedEventArgs : EventArgs
{
	public enum StatusType
	{
		Fulfilled,
		Unfulfilled
	}

	public PopulationActiveAspiration ActiveAspiration { get; private set; }

	public StatusType Status { get; private set; }

	public PopulationActiveAspirationStatusChangedEventArgs(PopulationActiveAspiration activeAspiration, StatusType status)
	{
		ActiveAspiration = activeAspiration;
		Status = status;
	}
}
