/// <summary>
/// Entity context for a curiosity; it asserts that the entity is present before asking it for the
/// node it sits on.
/// </summary>
public class EntityActionContext_Curiosity : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public EntityActionContext_Curiosity()
	{
	}

	public EntityActionContext_Curiosity(Curiosity curiosity) : base(curiosity)
	{
	}

	public Curiosity Curiosity
	{
		get
		{
			return base.IGameEntity as Curiosity;
		}
	}

	public GameNode GetGameNode()
	{
		Game.AssertNotNull(this.Curiosity);
		return this.Curiosity.GetNode();
	}
}
