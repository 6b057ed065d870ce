/*
 * Event data pairing a victory condition with an empire; the constructor rejects a null for
 * either, so both properties are set once and never null.
 */
using System;

public class VictoryConditionRaisedEventArgs : EventArgs
{
	public VictoryConditionRaisedEventArgs(VictoryConditionDefinition victoryCondition, Empire empire)
	{
		if (victoryCondition == null)
		{
			throw new ArgumentNullException("victoryCondition");
		}
		// ReferenceEquals tests for null without using any equality operator Empire may define.
		if (object.ReferenceEquals(empire, null))
		{
			throw new ArgumentNullException("empire");
		}
		this.Empire = empire;
		this.VictoryConditionDefinition = victoryCondition;
	}

	public Empire Empire { get; private set; }

	public VictoryConditionDefinition VictoryConditionDefinition { get; private set; }
}
