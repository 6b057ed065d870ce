/*
 * Base for datatable alterations that can be applied to and removed from a game entity.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class EntityAlterationDefinition : DatatableElement
{
	public abstract void ApplyAlteration(IGameEntity gameEntity, bool refresh);
	
	public abstract void RemoveAlteration(IGameEntity gameEntity, bool refresh);
}
