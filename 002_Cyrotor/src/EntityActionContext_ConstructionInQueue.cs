/// <summary>
/// Entity context for a construction; the typed getter casts the stored entity and returns null
/// when it is not a Construction.
/// </summary>
public class EntityActionContext_ConstructionInQueue : EntityActionContext_IGameEntity
{
	public EntityActionContext_ConstructionInQueue()
	{
	}

	public EntityActionContext_ConstructionInQueue(Construction construction) : base(construction)
	{
	}

	public Construction Construction
	{
		get
		{
			return base.IGameEntity as Construction;
		}
	}
}
