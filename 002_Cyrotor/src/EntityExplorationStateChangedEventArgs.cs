/*
 * Carries one exploration change: the entity, the empire, and the state after and before the
 * change, set once in the constructor and read-only outside it.
 */
using System;

public class EntityExplorationStateChangedEventArgs : EventArgs
{
	public IExplorableEntity GameEntity { get; private set; }

	public Empire Empire { get; private set; }

	public EntityExploration.State State { get; private set; }

	public EntityExploration.State PreviousState { get; private set; }

	public EntityExplorationStateChangedEventArgs(IExplorableEntity gameEntity, Empire empire, EntityExploration.State state, EntityExploration.State previousState)
	{
		this.GameEntity = gameEntity;
		this.Empire = empire;
		this.State = state;
		this.PreviousState = previousState;
	}
}
