/*
 * Event data announcing a switch to a new pattern of a squadron formation: the formation, the
 * pattern now in force, and whether the change should happen instantly.
 */
using System;


public class SquadronFormationPatternDefinitionChangedEventArgs : EventArgs
{
	public SquadronFormationPatternDefinitionChangedEventArgs(SquadronFormationDefinition formationDefinition, SquadronFormationPatternDefinition newFormationPatternDefinition, bool instantTransition)
	{
		this.FormationDefinition = formationDefinition;
		this.NewFormationPatternDefinition = newFormationPatternDefinition;
		this.InstantTransition = instantTransition;
	}

	public SquadronFormationDefinition FormationDefinition { get; private set; }

	public SquadronFormationPatternDefinition NewFormationPatternDefinition { get; private set; }

	public bool InstantTransition { get; private set; }
}
