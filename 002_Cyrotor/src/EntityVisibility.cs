/*
 * Keeps, for each empire slot, an entity's visibility layer and an invisible flag. The layers
 * array is the client view, and changes to it raise OnLayerChanged. On the host, serverLayers
 * holds the authoritative layers and spreads each change to empires that share vision. Around a
 * refresh, the host snapshots its layers so that only changed layers are emitted as
 * OrderUpdateVisibility operations. Load must run before SetLayer by index or any server method,
 * because it sets the empire table and hosting flag and allocates the snapshot.
 */
using System;
using System.Linq;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;

[SerializationVersion(1u)]
public class EntityVisibility : ISerializable
{
	/// <summary>
	/// Values go from least to most visible; ServerSetLayer compares layers by this byte order.
	/// </summary>
	public enum Layer : byte
	{
		Unknown,
		Known,
		Marked,
		Visible,
		Exposed,
		// The names other parts of the game give to the same layers.
		Revealed = Known,
		Shrouded = Known,
		Discovery = Known,
		DiscoveryVision = Known,
		Radar = Known,
		Frontier = Known,
		Partial = Marked,
		Tagged = Marked,
		Type = Marked,
		Unit = Marked,
		Structure = Marked,
		Sighted = Visible,
		Visibility = Visible,
		OrderOfBattle = Visible,
		Firewall = Visible,
		Interactive = Exposed,
		MajorEmpire = Exposed,
		Owner = Exposed
	}

	private IVisibleEntity gameEntity;
	private Empire[] gameEmpires;
	private int gameEmpiresLength;
	private EntityVisibility.Layer[] layers;
	private bool[] invisibles;
	private bool isHosting;
	/// <summary>
	/// Host-side layers; these, not layers, are what SerializeElements saves.
	/// </summary>
	private Layer[] serverLayers;
	/// <summary>
	/// Host-only snapshot written by ServerPreRefreshVisibility and read by
	/// ServerPostRefreshVisibility; Load allocates it only when hosting.
	/// </summary>
	private Layer[] serverPreRefreshLayers;
	private bool isLoaded;

	public EntityVisibility(int empireCount)
	{
		this.invisibles = new bool[empireCount];
		this.layers = new EntityVisibility.Layer[empireCount];
		this.serverLayers = new EntityVisibility.Layer[empireCount];
	}

	protected EntityVisibility()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.serverLayers = serializer.SerializeElement<EntityVisibility.Layer>("Layers", this.serverLayers, "Layer");
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			this.layers = new EntityVisibility.Layer[this.serverLayers.Length];
			// The client view starts equal to the saved server layers, and no change event is
			// raised for it.
			Array.Copy(this.serverLayers, this.layers, this.serverLayers.Length);
		}
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.invisibles = serializer.SerializeElement<bool>("Undiscoverables", this.invisibles, "Undiscoverable");
		}
		else
		{
			// Saves older than version 1 have no invisible flags, so every empire starts with
			// false, one flag per layer slot.
			this.invisibles = new bool[this.layers.Length];
		}
	}

	public event EventHandler<EntityVisibilityLayerChangedEventArgs> OnLayerChanged;

	public EntityVisibility.Layer this[Empire empire]
	{
		get
		{
			return this.GetLayer(empire);
		}
	}

	public void Load(IVisibleEntity gameEntity)
	{
		this.gameEntity = gameEntity;
		IGameService gameService = Services.GetService<IGameService>();
		Game game = gameService.Game as Game;
		this.gameEmpires = game.Empires;
		this.gameEmpiresLength = game.Empires.Length;
		ISessionService sessionService = Services.GetService<ISessionService>();
		this.isHosting = sessionService.Session.IsHosting;
		if (this.isHosting)
		{
			this.serverPreRefreshLayers = new EntityVisibility.Layer[this.layers.Length];
		}
		this.isLoaded = true;
	}

	public void Release()
	{
		this.gameEntity = null;
		this.gameEmpires = null;
		this.isLoaded = false;
	}

	public EntityVisibility.Layer GetLayer(Empire empire)
	{
		Game.AssertNotNull(this.layers);
		Game.Assert(empire.Index < this.layers.Length);
		return this.layers[empire.Index];
	}

	public void SetLayer(int empireIndex, EntityVisibility.Layer layer, bool silent = false)
	{
		Empire empire = this.gameEmpires[empireIndex];
		this.SetLayer(empire, layer, silent);
	}

	public void SetLayer(Empire empire, EntityVisibility.Layer layer, bool silent = false)
	{
		int index = empire.Index;
		// On the host the server layer is updated before the equality check, so it is set and
		// spread to vision-sharing empires even when the client layer is already equal.
		if (this.isHosting)
		{
			this.ServerSetLayer(empire, index, layer);
		}
		if (this.layers[index] == layer)
		{
			return;
		}
		EntityVisibility.Layer previousLayer = this.layers[index];
		this.layers[index] = layer;
		// A silent call still changes the layer but raises no event.
		if (this.OnLayerChanged != null && !silent)
		{
			this.OnLayerChanged(this, new EntityVisibilityLayerChangedEventArgs(this.gameEntity, empire, previousLayer, layer));
		}
	}

	public bool IsInvisible(Cyrotor.Unity.Game.Empire empire)
	{
		return this.IsInvisible(empire.Index);
	}

	public bool IsInvisible(int empireIndex)
	{
		return this.invisibles[empireIndex];
	}

	public void SetInvisible(int empireIndex, bool undiscoverable)
	{
		Game.AssertNotNull(this.invisibles);
		Game.Assert(empireIndex >= 0 && empireIndex < this.invisibles.Length);
		this.invisibles[empireIndex] = undiscoverable;
	}

	public EntityVisibility.Layer ServerGetLayer(Empire empire)
	{
		Game.AssertNotNull(this.serverLayers);
		Game.Assert(empire.Index < this.serverLayers.Length);
		return this.serverLayers[empire.Index];
	}

	public void ServerSetLayer(Empire empire, int empireIndex, EntityVisibility.Layer layer)
	{
		// The empire's own server layer takes the new value even when it is lower; other empires'
		// layers below only ever rise.
		this.serverLayers[empireIndex] = layer;
		for (int i = 0; i < this.gameEmpiresLength; i++)
		{
			if (i == empireIndex)
			{
				continue;
			}
			// Another empire is raised when bit empireIndex of its VisionSharingBits is set. For
			// example, setting empire 2 to Visible raises empire 0 from Known to Visible if empire
			// 0 has bit 4 (value 4) set; an empire already at Exposed keeps it.
			if ((this.gameEmpires[i].VisionSharingBits & (1L << empireIndex)) == 0L)
			{
				continue;
			}
			if (this.serverLayers[i] >= layer)
			{
				continue;
			}
			this.serverLayers[i] = layer;
		}
	}

	public void ServerPreRefreshVisibility(long neededRefreshBits)
	{
		// For each empire whose bit is set in neededRefreshBits, stores its layer and then drops
		// any layer other than Unknown to Known, so the refresh must raise it again.
		for (int i = 0; i < this.serverLayers.Length; i++)
		{
			if ((neededRefreshBits & (1L << i)) == 0L)
			{
				continue;
			}
			this.serverPreRefreshLayers[i] = this.serverLayers[i];
			if (this.serverLayers[i] != EntityVisibility.Layer.Unknown)
			{
				this.serverLayers[i] = EntityVisibility.Layer.Known;
			}
		}
	}

	public void ServerPostRefreshVisibility(long neededRefreshBits, OrderUpdateVisibility order)
	{
		// Expects the same bits as the matching pre-refresh call. For each such empire whose layer
		// differs from the snapshot, it adds one operation with the entity GUID, empire index and
		// new layer.
		EntityVisibility.Layer[] array = this.serverLayers;
		for (int i = 0; i < array.Length; i++)
		{
			if ((neededRefreshBits & (1L << i)) == 0L)
			{
				continue;
			}
			if (array[i] != this.serverPreRefreshLayers[i])
			{
				order.Operations.Add(new OrderUpdateVisibility.VisibilityOperation(this.gameEntity.GUID, i, array[i]));
			}
		}
	}

	public override string ToString()
	{
		// Formats the layer letters, a slash, then one T or F per empire from the invisible flags.
		return string.Format(
			"{0}/{1}", 
			this.layers.Aggregate(string.Empty, (string current, EntityVisibility.Layer t) => current + t.ToString()[0]),
			this.invisibles.Aggregate(string.Empty, (string current, bool t) => current + t.ToString()[0]));
	}
}
