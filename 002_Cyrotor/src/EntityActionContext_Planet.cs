/// <summary>
/// Entity context for a planet, whose game node is the star system node the planet belongs to.
/// </summary>
public class EntityActionContext_Planet : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public EntityActionContext_Planet()
	{
	}

	public EntityActionContext_Planet(Planet planet) : base(planet)
	{
	}

	public Planet Planet
	{
		get
		{
			return base.IGameEntity as Planet;
		}
	}

	public GameNode GetGameNode()
	{
		return this.Planet.StarSystemNode;
	}
}
