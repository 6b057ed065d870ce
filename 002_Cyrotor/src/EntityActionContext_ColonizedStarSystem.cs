/// <summary>
/// Entity context for a colonized star system, whose game node comes from the system. The typed
/// getter returns null when the stored entity is of another type.
/// </summary>
public class EntityActionContext_ColonizedStarSystem : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public EntityActionContext_ColonizedStarSystem()
	{
	}

	public EntityActionContext_ColonizedStarSystem(ColonizedStarSystem colonizedStarSystem) : base(colonizedStarSystem)
	{
	}

	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return base.IGameEntity as ColonizedStarSystem;
		}
	}

	public GameNode GetGameNode()
	{
		return this.ColonizedStarSystem.Node;
	}
}
