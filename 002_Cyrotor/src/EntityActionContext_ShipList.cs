/*
 * Context holding a list of ships. In binary it is a 32-bit count followed by each ship's 64-bit
 * GUID, and each GUID is resolved through the entity repository on read. No XML hooks are
 * overridden, so XML saving stores nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Framework;

public class EntityActionContext_ShipList : EntityActionContext
{
	public EntityActionContext_ShipList()
	{
	}

	public EntityActionContext_ShipList(List<Ship> ships)
	{
		this.Ships = ships;
	}

	public List<Ship> Ships { get; private set; }

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write((this.Ships == null) ? 0 : this.Ships.Count);
		if (this.Ships != null)
		{
			for (int i = 0; i < this.Ships.Count; i++)
			{
				writer.Write((ulong)this.Ships[i].GUID);
			}
		}
	}

	public override void Deserialize(BinaryReader reader)
	{
		int shipCount = reader.ReadInt32();
		// An existing list is added to, not replaced.
		if (this.Ships == null)
		{
			this.Ships = new List<Ship>(shipCount);
		}
		for (int i = 0; i < shipCount; i++)
		{
			GameEntityGUID guid = (GameEntityGUID)reader.ReadUInt64();
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			// Without the repository service, the GUID is still read, which keeps the stream
			// aligned, but no ship is added.
			if (gameEntityRepositoryService != null)
			{
				IGameEntity iGameEntity = null;
				if (!gameEntityRepositoryService.TryGetValue(guid, out iGameEntity))
				{
					// An unknown GUID throws, as does an entity that is not a Ship, and either one
					// stops the read partway.
					throw new Cyrotor.Diagnostics.Exception("The game entity #{0} cannot be found.", new object[]
					{
						guid
					});
				}
				Ship ship = iGameEntity as Ship;
				if (ship == null)
				{
					throw new Cyrotor.Diagnostics.Exception("The game entity #{0} is not a Ship.", new object[]
					{
						guid
					});
				}
				this.Ships.Add(ship);
			}
		}
	}
}
