/*
 * Event data that carries a senate election result, which only the constructor sets.
 */
using System;


public class ElectionCompletedEventArgs : EventArgs
{
	public ElectionCompletedEventArgs(ElectionResult senateElectionResult)
	{
		this.SenateElectionResult = senateElectionResult;
	}

	public ElectionResult SenateElectionResult { get; private set; }
}
