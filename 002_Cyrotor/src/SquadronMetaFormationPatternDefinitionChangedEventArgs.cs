/*
 * Event data announcing that a meta formation has switched patterns. It carries the formation
 * definition and the pattern now in force, which may be null.
 */
using System;


public class SquadronMetaFormationPatternDefinitionChangedEventArgs : EventArgs
{
	public SquadronMetaFormationPatternDefinitionChangedEventArgs(SquadronMetaFormationDefinition metaFormationDefinition, SquadronMetaFormationPatternDefinition newMetaFormationPatternDefinition)
	{
		this.MetaFormationDefinition = metaFormationDefinition;
		this.NewMetaFormationPatternDefinition = newMetaFormationPatternDefinition;
	}

	public SquadronMetaFormationDefinition MetaFormationDefinition { get; private set; }

	public SquadronMetaFormationPatternDefinition NewMetaFormationPatternDefinition { get; private set; }
}
