/*
 * Carries the population whose political score changed.
 */
using System;

public class PoliticalScoreChangedEventArgs : EventArgs
{
	public PoliticalScoreChangedEventArgs(Population population)
	{
		this.Population = population;
	}

	public Population Population { get; private set; }
}
