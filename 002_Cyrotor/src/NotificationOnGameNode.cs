/*
 * Abstract base for notifications tied to one game node. It saves the node's GUID and looks up the
 * node lazily from the entity repository. At bind time it captures the instigator's leader name as
 * a plain string so the text survives saving. Title and description templates receive the node
 * name first and the instigator text second. ShowLocation moves the galaxy view to the node when
 * it resolves.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

public abstract class NotificationOnGameNode : GuiNotification
{
	private GameNode privateGameNode;

	private GameEntityGUID gameNodeGuid;

	protected NotificationOnGameNode()
	{
	}

	public override bool HasLocation
	{
		get
		{
			// Always reports a location, even before the node has been looked up.
			return true;
		}
	}

	public GameNode GameNode
	{
		get
		{
			// Tried on every read while the cache is null; a failed lookup logs an error and
			// leaves null.
			if (this.privateGameNode == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (!gameEntityRepositoryService.TryGetValue(this.gameNodeGuid, out gameEntity))
				{
					Diagnostics.LogError("Could not retrieve entity '{0}'", new object[]
					{
						this.gameNodeGuid
					});
				}
				this.privateGameNode = (gameEntity as GameNode);
			}
			return this.privateGameNode;
		}
		private set
		{
			this.gameNodeGuid = ((value != null) ? value.GUID : GameEntityGUID.Zero);
			this.privateGameNode = value;
		}
	}

	public string InstigatorToString { get; private set; }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnGameNode eventOnGameNode = gameEvent as EventOnGameNode;
		if (eventOnGameNode == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.GameNode = eventOnGameNode.GameNode;
		// An instigator that is not an Empire gives an empty string. An Empire without a GUI
		// wrapper leaves InstigatorToString unchanged.
		Empire empire = eventOnGameNode.Instigator as Empire;
		if (empire != null)
		{
			GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
			if (guiEmpire != null)
			{
				// The leader name is computed relative to the receiving empire, with
				// "%EmpireYouTitle" passed as a key.
				this.InstigatorToString = guiEmpire.GetLeaderName(eventOnGameNode.Empire as Empire, false, true, true, false, "%EmpireYouTitle");
			}
		}
		else
		{
			this.InstigatorToString = string.Empty;
		}
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(),new object[]
		{
			this.GameNode.LocalizedName,
			this.InstigatorToString
		});
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(),new object[]
		{
			this.GameNode.LocalizedName,
			this.InstigatorToString
		});
	}

	public override void ShowLocation()
	{
		GameNode gameNode = this.GameNode;
		if (gameNode != null)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(gameNode.GalaxyPosition);
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.gameNodeGuid = serializer.SerializeElement<GameEntityGUID>("GameNodeGUID", this.gameNodeGuid);
		// The instigator text is saved under the element name "OtherEmpire".
		this.InstigatorToString = serializer.SerializeElement<string>("OtherEmpire", this.InstigatorToString);
	}
}
