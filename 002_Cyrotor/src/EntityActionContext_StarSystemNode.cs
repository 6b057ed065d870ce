/// <summary>
/// Game-node context whose typed getter narrows the node to a StarSystemNode, returning null for
/// any other kind of node.
/// </summary>
public class EntityActionContext_StarSystemNode : EntityActionContext_GameNode, ILocalEntityActionContext
{
	public EntityActionContext_StarSystemNode()
	{
	}

	public EntityActionContext_StarSystemNode(StarSystemNode node) : base(node)
	{
	}

	public StarSystemNode StarSystemNode
	{
		get
		{
			return base.IGameEntity as StarSystemNode;
		}
	}
}
