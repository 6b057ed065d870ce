/*
 * Carries one relation state change to event handlers: the empire whose relation changed, the
 * empire on the other side, and the new and previous states, all set once by the constructor and
 * read-only afterward.
 */
using System;

public class DiplomaticRelationStateChangeEventArgs : EventArgs
{
	public Empire Empire { get; private set; }


	public Empire EmpireWithWhichTheStatusChange { get; private set; }


	public DiplomaticRelationState DiplomaticRelationState { get; private set; }


	public DiplomaticRelationState PreviousDiplomaticRelationState { get; private set; }


	/// <summary>
	/// Stores the four arguments exactly as given, with no null checks, so handlers must allow for
	/// a null previous state if callers pass one.
	/// </summary>
	public DiplomaticRelationStateChangeEventArgs(Empire empire, Empire empireWithWhichTheStatusChange, DiplomaticRelationState diplomaticRelationState, DiplomaticRelationState previousDiplomaticRelationState)
	{
		this.Empire = empire;
		this.EmpireWithWhichTheStatusChange = empireWithWhichTheStatusChange;
		this.DiplomaticRelationState = diplomaticRelationState;
		this.PreviousDiplomaticRelationState = previousDiplomaticRelationState;
	}
}
