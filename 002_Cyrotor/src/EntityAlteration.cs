/*
 * Records which alteration of which entity filter was applied to a game entity, so that the
 * alteration definition can be looked up again from an action definition and the entity reference
 * survives saving. On serialization the entity is written as its GUID and the two indices as plain
 * attributes. After reading, Load must be called to turn that GUID back into the live entity
 * through the entity repository service. Until then, GameEntity stays null on a deserialized
 * instance.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class EntityAlteration : ISerializable
{
	private int filterIndex;
	private int alterationIndex;
	private GameEntityGUID serializeGUID;
	
	public EntityAlteration(IGameEntity gameEntity, int filterIndex, int alterationIndex)
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}

		this.GameEntity = gameEntity;
		this.filterIndex = filterIndex;
		this.alterationIndex = alterationIndex;
		this.serializeGUID = gameEntity.GUID;
	}
	
	/// <summary>
	/// Constructor used for deserialization: indices of -1 make GetAlterationDefinition return null
	/// until the attributes are read.
	/// </summary>
	protected EntityAlteration()
	{
		this.GameEntity = null;
		this.filterIndex = -1;
		this.alterationIndex = -1;
		this.serializeGUID = GameEntityGUID.Zero;
	}
	
	public IGameEntity GameEntity { get; private set; }
	
	/// <summary>
	/// Resolves the two stored indices against the given action definition. It returns null instead
	/// of throwing when either array is missing or an index is out of range, e.g. filterIndex 2
	/// when only two filters exist.
	/// </summary>
	public EntityAlterationDefinition GetAlterationDefinition(EntityActionDefinition entityActionDefinition)
	{
		if (entityActionDefinition == null)
		{
			throw new ArgumentNullException("EntityActionDefinition");
		}
		if (entityActionDefinition.EntityFilters == null || this.filterIndex < 0 || this.filterIndex >= entityActionDefinition.EntityFilters.Length)
		{
			return null;
		}
		EntityFilterDefinition entityFilterDefinition = entityActionDefinition.EntityFilters[this.filterIndex];
		Game.AssertNotNull(entityFilterDefinition);
		if (entityFilterDefinition.AlterationDefinitions == null || this.alterationIndex < 0 || this.alterationIndex >= entityFilterDefinition.AlterationDefinitions.Length)
		{
			return null;
		}
		return entityFilterDefinition.AlterationDefinitions[this.alterationIndex];
	}

	public void Load()
	{
		// A zero GUID means no entity was recorded, so there is nothing to look up. On a failed
		// lookup only a warning is logged and GameEntity keeps its current value.
		if (this.serializeGUID != GameEntityGUID.Zero)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity;
			if (gameEntityRepositoryService.TryGetValue(this.serializeGUID, out gameEntity))
			{
				this.GameEntity = gameEntity;
			}
			else
			{
				Game.LogWarning("Can't retrieve game entity {0}.", new object[] { this.serializeGUID });
			}
		}
	}
	
	public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		// When writing, the GUID comes from the live entity, or zero if there is none. When
		// reading, the returned value fills serializeGUID for Load to resolve later.
		this.serializeGUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", (this.GameEntity != null) ? this.GameEntity.GUID : GameEntityGUID.Zero);
		this.filterIndex = serializer.SerializeAttribute<int>("FilterIndex", this.filterIndex);
		this.alterationIndex = serializer.SerializeAttribute<int>("AlterationIndex", this.alterationIndex);
	}
	
	public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}
}
