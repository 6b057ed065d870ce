/// <summary>
/// Entity context whose entity is a game node; GetGameNode returns that node, or null when the
/// stored entity is not a GameNode.
/// </summary>
public class EntityActionContext_GameNode : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public EntityActionContext_GameNode()
	{
	}

	public EntityActionContext_GameNode(GameNode node) : base(node)
	{
	}

	public GameNode GameNode
	{
		get
		{
			return base.IGameEntity as GameNode;
		}
	}

	public GameNode GetGameNode()
	{
		return this.GameNode;
	}
}
