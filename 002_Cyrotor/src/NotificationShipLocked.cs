/*
 * Abstract base for notices about a locked ship. Bind takes the ship from an EventOnShip and the
 * node from that ship's garrison, and stores both as object references plus GUIDs. Only the GUIDs
 * are serialized, so after a load the Ship and GameNode getters look them up in the entity
 * repository on first access and cache the result. The title and description wrap the ship's GUI
 * title, and ShowLocation centres the galaxy view on the node.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Xml.Serialization;
using Cyrotor.Serialization;

public abstract class NotificationShipLocked : GuiNotification
{
	/// <summary>
	/// Saved identity of the node; the setter keeps it in step with the cached reference.
	/// </summary>
	private GameEntityGUID gameNodeGUID;

	private GameEntityGUID shipGUID;

	private GameNode privateGameNode;

	private Ship privateShip;

	public override bool HasLocation
	{
		get
		{
			return this.GameNode != null;
		}
	}

	public GameNode GameNode
	{
		get
		{
			// An empty cache starts a lookup. A failed lookup logs an error, and if the result
			// isn't a GameNode the cache stays null, so the next read looks it up again.
			if (this.privateGameNode == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				Game.AssertNotNull(gameEntityRepositoryService);
				IGameEntity entity;
				if (!gameEntityRepositoryService.TryGetValue(this.gameNodeGUID, out entity))
				{
					Game.LogError("Could not retrieve entity {0}", new object[]
					{
						this.gameNodeGUID
					});
				}
				this.privateGameNode = (entity as GameNode);
			}
			return this.privateGameNode;
		}
		protected set
		{
			this.privateGameNode = value;
			// Setting null stores GameEntityGUID.Zero, so the GUID matches the reference set here.
			this.gameNodeGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
		}
	}

	public Ship Ship
	{
		get
		{
			if (this.privateShip == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				Game.AssertNotNull(gameEntityRepositoryService);
				IGameEntity entity;
				if (!gameEntityRepositoryService.TryGetValue(this.shipGUID, out entity))
				{
					Game.LogError("Could not retrieve entity {0}", new object[]
					{
						this.shipGUID
					});
				}
				this.privateShip = (entity as Ship);
			}
			return this.privateShip;
		}
		protected set
		{
			this.privateShip = value;
			// Same pairing as GameNode: the GUID follows the assigned ship, or Zero when null.
			this.shipGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
		}
	}

	protected NotificationShipLocked()
	{
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnShip eventOnShip = gameEvent as EventOnShip;
		if (eventOnShip == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.Ship = eventOnShip.Ship;
		// The node is taken from where the ship's garrison sits at binding time.
		this.GameNode = eventOnShip.Ship.Garrison.GetGameNode();
		return true;
	}

	public override string GetTitle()
	{
		GuiShip guiShip = new GuiShip(this.Ship);
		string title = guiShip.Title;
		return Gui.Localize(base.GetTitle(), new object[]
		{
			title
		});
	}

	public override string GetDescription()
	{
		GuiShip guiShip = new GuiShip(this.Ship);
		string title = guiShip.Title;
		return Gui.Localize(base.GetDescription(), new object[]
		{
			title,
			this.GameNode.LocalizedName
		});
	}

	public override void ShowLocation()
	{
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.GameNode.GalaxyPosition);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Only the two GUIDs are written; the cached objects are rebuilt on first access after
		// loading.
		this.shipGUID = serializer.SerializeElement<GameEntityGUID>("ShipGUID", this.shipGUID);
		this.gameNodeGUID = serializer.SerializeElement<GameEntityGUID>("GameNodeGUID", this.gameNodeGUID);
	}
}
