/*
 * Abstract base for notifications about a mothership. It stores the mothership and its game node
 * as entity GUIDs, which survive saving, and looks each one up in the entity repository the first
 * time it is read. Bind copies both entities from an EventOnMothership. The description is filled
 * with the ship's title and the node's name, and ShowLocation moves the galaxy view to the node.
 * The saved format is versioned: version 1 adds the mothership GUID and version 2 adds the game
 * node GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

/// <summary>
/// Declares version 2, the highest version that SerializeElements tests for.
/// </summary>
[SerializationVersion(2U)]
public abstract class NotificationMothershipEvent : GuiNotification
{
	protected NotificationMothershipEvent()
	{
	}

	/// <summary>
	/// Reading this triggers the lazy GameNode lookup, so a GUID that cannot be resolved gives
	/// false and the notification offers no location.
	/// </summary>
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
			// The lookup runs only while the cache is null. A failed lookup logs an error, leaves
			// the cache null, and is tried again on the next read.
			if (this.privateGameNode == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

				Game.AssertNotNull(gameEntityRepositoryService);

				IGameEntity gameEntity;
				if (!gameEntityRepositoryService.TryGetValue(this.gameNodeGUID, out gameEntity))
				{
					Game.LogError("Could not retrieve entity {0}", new object[]
					{
						this.gameNodeGUID
					});
				}
				this.privateGameNode = (gameEntity as GameNode);
			}
			return this.privateGameNode;
		}
		private set
		{
			// Sets the entity and its GUID together so they cannot disagree; null stores
			// GameEntityGUID.Zero.
			this.privateGameNode = value;
			this.gameNodeGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
		}
	}

	public Mothership Mothership
	{
		get
		{
			if (this.privateMothership == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

				Game.AssertNotNull(gameEntityRepositoryService);

				IGameEntity gameEntity;
				if (!gameEntityRepositoryService.TryGetValue(this.mothershipGUID, out gameEntity))
				{
					Game.LogError("Could not retrieve entity {0}", new object[]
					{
						this.mothershipGUID
					});
				}
				this.privateMothership = (gameEntity as Mothership);
			}
			return this.privateMothership;
		}
		private set
		{
			// Same pairing as GameNode: the cache and the GUID are written together, and null maps
			// to Zero.
			this.privateMothership = value;
			this.mothershipGUID = ((value != null) ? value.GUID : GameEntityGUID.Zero);
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnMothership eventOnMothership = gameEvent as EventOnMothership;
		if (eventOnMothership == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Assigning through the private setters also records the GUIDs that SerializeElements
		// writes.
		this.GameNode = eventOnMothership.GameNode;
		this.Mothership = eventOnMothership.Mothership;
		return true;
	}

	public override string GetDescription()
	{
		// The first placeholder gets the mothership's localized title and the second gets the
		// node's localized name.
		GuiShip guiShip = new GuiShip(this.Mothership);
		string text = Gui.Localize(guiShip.Title);
		return Gui.Localize(base.GetDescription(),new object[] 
		{
			text,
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
		// Data saved at version 0 has no MothershipGUID element, so the field keeps its current
		// value.
		if (versionNumber >= 1u)
		{
			this.mothershipGUID = serializer.SerializeElement<GameEntityGUID>("MothershipGUID", this.mothershipGUID);
		}
		// The StarSystemNodeGUID element is skipped at every version, between the two GUID reads.
		serializer.Skip("StarSystemNodeGUID");
		if (versionNumber >= 2u)
		{
			// The game node GUID is read only from version 2 data onward.
			this.gameNodeGUID = serializer.SerializeElement<GameEntityGUID>("GameNodeGUID", this.gameNodeGUID);
		}
	}

	private GameEntityGUID gameNodeGUID;

	private GameEntityGUID mothershipGUID;

	private GameNode privateGameNode;

	private Mothership privateMothership;
}
