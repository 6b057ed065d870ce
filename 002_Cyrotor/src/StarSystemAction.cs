/*
 * Abstract base for entity actions started by a colonized star system, where ColonizedStarSystem
 * casts the initiator back and yields null for any other type.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xna.Simulation;

public abstract class StarSystemAction : EntityAction
{
	protected ColonizedStarSystem ColonizedStarSystem => base.Initiator as ColonizedStarSystem;

	public StarSystemAction(ulong entityActionID, EntityActionDefinition definition, ColonizedStarSystem colonizedStarSystem, EntityActionContext context)
		: base(entityActionID, definition, colonizedStarSystem, context)
	{
	}

	protected StarSystemAction()
	{
	}
}
