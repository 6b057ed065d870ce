/*
 * Groups galaxy nodes into a constellation that is saved, reloaded, and tracked per empire for
 * exploration and discovery. Nodes are saved as a list of GUIDs. Load resolves those GUIDs through
 * the entity repository, links each node back to this constellation, subscribes to its exploration
 * changes, and maps the saved discoverer index back to an empire. Exploration must exist before
 * Load runs, either from Initialize or from deserialization, and Release undoes the subscriptions.
 * Each node's exploration change recomputes this constellation's state for that empire from the
 * star systems that count toward ownership.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;
using Serialization = Cyrotor.Serialization;

public class Constellation : Serialization.ISerializable, IGameEntity, IGalaxyEntityMappingOverride, IExplorableEntity, IGameEntityWithGalaxyPosition
{
	public GameEntityGUID GUID { get; private set; }

	public string Name { get; set; }

	public string LocalizedName
	{
		get
		{
			// Localizes again only when Name has changed since the last call; both cache fields
			// start empty, so an empty name returns an empty string without localizing.
			if (this.Name != this.lastName)
			{
				this.lastLocalizedName = Gui.Localize(this.Name);
				this.lastName = this.Name;
			}
			return this.lastLocalizedName;
		}
	}

	public List<GameNode> GameNodes { get; private set; }

	public IEnumerable<SpecialNode> SpecialNodes
	{
		get
		{
			Game.AssertNotNull<List<GameNode>>(this.GameNodes);
			for (int nodeIndex = 0; nodeIndex < this.GameNodes.Count; nodeIndex++)
			{
				SpecialNode specialNode = this.GameNodes[nodeIndex] as SpecialNode;
				if (specialNode != null)
				{
					yield return specialNode;
				}
			}
		}
	}

	public IEnumerable<StarSystemNode> StarSystemNodes
	{
		get
		{
			Game.AssertNotNull<List<GameNode>>(this.GameNodes);
			for (int nodeIndex = 0; nodeIndex < this.GameNodes.Count; nodeIndex++)
			{
				StarSystemNode starSystemNode = this.GameNodes[nodeIndex] as StarSystemNode;
				if (starSystemNode != null)
				{
					yield return starSystemNode;
				}
			}
		}
	}

	public IEnumerable<StarSystemNode> StarSystemNodesToColonizeForConstellationOwnership
	{
		get
		{
			Game.AssertNotNull<List<GameNode>>(this.GameNodes);
			for (int nodeIndex = 0; nodeIndex < this.GameNodes.Count; nodeIndex++)
			{
				if (this.MustBeColonizedForConstellationOwnership(this.GameNodes[nodeIndex]))
				{
					// Only star systems pass the ownership check, so this cast never yields null.
					yield return this.GameNodes[nodeIndex] as StarSystemNode;
				}
			}
		}
	}

	public int StarSystemNodesToColonizeForConstellationOwnershipCount
	{
		get
		{
			// Counted once on first read and then cached, with -1 marking not yet counted; nodes
			// added after that first read do not change the cached value.
			if (this.starSystemNodesToColonizeForConstellationOwnershipCount < 0)
			{
				this.starSystemNodesToColonizeForConstellationOwnershipCount = 0;
				using (IEnumerator<StarSystemNode> enumerator = this.StarSystemNodesToColonizeForConstellationOwnership.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						GameNode gameNode = enumerator.Current;
						this.starSystemNodesToColonizeForConstellationOwnershipCount++;
					}
				}
			}
			return this.starSystemNodesToColonizeForConstellationOwnershipCount;
		}
	}

	public int HomeCount { get; set; }

	public EntityExploration Exploration { get; set; }

	public Empire DiscoverEmpire { get; private set; }

	public int DiscoverTurn { get; private set; }

	public GalaxyPosition GalaxyPosition { get; set; }

	public Constellation()
	{
		this.GameNodes = new List<GameNode>();
	}

	public Constellation(GameEntityGUID guid) : this()
	{
		this.GUID = guid;
	}

	public virtual void SerializeAttributes(Serialization.IAttributesSerializer serializer, Serialization.IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
		// A live discoverer overwrites the stored index before it is written. On read,
		// DiscoverEmpire is still null, so the loaded index stays for Load to map back to an
		// empire.
		if (this.DiscoverEmpire != null)
		{
			this.discoverEmpireIndex = this.DiscoverEmpire.Index;
		}
		this.discoverEmpireIndex = serializer.SerializeAttribute<int>("DiscoverEmpire", this.discoverEmpireIndex);
		this.DiscoverTurn = serializer.SerializeAttribute<int>("DiscoverTurn", this.DiscoverTurn);
	}

	public virtual void SerializeElements(Serialization.IElementsSerializer serializer, Serialization.IVersionProvider versionProvider)
	{
		this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("Position", this.GalaxyPosition);
		this.Exploration = serializer.SerializeElement<EntityExploration>("Exploration", this.Exploration);
		// GUIDs are rebuilt from GameNodes before each write; on read, the returned list is kept
		// here until Load resolves it.
		this.serializeNodeGuids = this.GameNodes.ConvertAll<GameEntityGUID>((GameNode match) => match.GUID);
		this.serializeNodeGuids = serializer.SerializeElement<GameEntityGUID>("GameNodes", this.serializeNodeGuids);
	}

	public void AddNode(GameNode gameNode)
	{
		this.GameNodes.Add(gameNode);
	}

	public virtual void Initialize(Galaxy galaxy)
	{
		if (galaxy == null)
		{
			throw new ArgumentNullException("galaxy");
		}
		// A fresh exploration record sized to the galaxy's empire count; a null galaxy throws
		// instead.
		this.Exploration = new EntityExploration(galaxy.EmpireCount);
	}

	public void Load(Galaxy galaxy)
	{
		this.Exploration.Load(this);
		// GUIDs that cannot be found, or that do not belong to a GameNode, are logged and skipped,
		// so the rest of the nodes still load.
		if (this.serializeNodeGuids != null)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			for (int i = 0; i < this.serializeNodeGuids.Count; i++)
			{
				GameEntityGUID key = this.serializeNodeGuids[i];
				IGameEntity gameEntity;
				if (!gameEntityRepositoryService.TryGetValue(key, out gameEntity))
				{
					Game.LogWarning("Can't retrieve game entity {0}.", new object[] { key });
				}
				else
				{
					GameNode gameNode = gameEntity as GameNode;
					if (gameNode == null)
					{
						Game.LogWarning("Game entity {0} must be a GameNode.", new object[] { key });
					}
					else
					{
						this.GameNodes.Add(gameNode);
					}
				}
			}
		}
		for (int j = 0; j < this.GameNodes.Count; j++)
		{
			GameNode node = this.GameNodes[j];
			node.Constellation = this;
			node.Exploration.OnStateChanged += this.Exploration_OnStateChanged;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull<IGameService>(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull<Game>(game);
		// The default -1 (no discoverer when saved) or any index outside the empire array leaves
		// DiscoverEmpire null.
		if (this.discoverEmpireIndex >= 0 && this.discoverEmpireIndex < game.Empires.Length)
		{
			this.DiscoverEmpire = game.Empires[this.discoverEmpireIndex];
		}
	}

	public void Release()
	{
		for (int i = 0; i < this.GameNodes.Count; i++)
		{
			GameNode gameNode = this.GameNodes[i];
			gameNode.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
		}
		// Unsubscribes from every node so they stop calling back into this constellation, then
		// drops the exploration record.
		this.Exploration = null;
	}

	public void Discover(Empire empire)
	{
		this.DiscoverEmpire = empire;
		this.DiscoverTurn = (Services.GetService<IGameService>().Game as Game).Turn;
	}

	/// <summary>
	/// A node counts toward ownership only if it is a star system, Visibility.IsInvisible(0) is
	/// false for it, and at least one of its links is a WarpLink.
	/// </summary>
	public bool MustBeColonizedForConstellationOwnership(GameNode node)
	{
		StarSystemNode starSystemNode = node as StarSystemNode;
		if (starSystemNode == null)
		{
			return false;
		}
		if (starSystemNode.Visibility.IsInvisible(0))
		{
			return false;
		}
		bool hasWarpLink = false;
		for (int i = 0; i < starSystemNode.Links.Count; i++)
		{
			if (starSystemNode.Links[i] is WarpLink)
			{
				hasWarpLink = true;
				break;
			}
		}
		return hasWarpLink;
	}

	public override string ToString()
	{
		return string.Format("Constellation: {0} (GUID: {1}", this.Name, this.GUID);
	}

	bool IGalaxyEntityMappingOverride.TryResolve(out string mappingName)
	{
		// Both TryResolve overloads always succeed: one gives a fixed mapping name, the other a
		// context that exposes this GUID under the key GUID.
		mappingName = "ClassConstellation";
		return true;
	}

	bool IGalaxyEntityMappingOverride.TryResolve(out InterpreterContext context)
	{
		context = new InterpreterContext();
		context.Register("GUID", this.GUID);
		return true;
	}

	private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		// Only major empires drive constellation exploration, and once the constellation is
		// Revealed or beyond for an empire, the handler leaves it unchanged.
		if (!(e.Empire is MajorEmpire))
		{
			return;
		}
		if (this.Exploration.GetState(e.Empire) >= EntityExploration.State.Revealed)
		{
			return;
		}
		// Starts as fully revealed only when there are nodes; any counting star system below
		// Revealed clears the flag. The loop stops as soon as one revealed and one unrevealed
		// counting system have both been seen, because the outcome is then fixed.
		bool isFullyRevealed = this.GameNodes.Count > 0;
		int revealedCount = 0;
		for (int i = 0; i < this.GameNodes.Count; i++)
		{
			GameNode gameNode = this.GameNodes[i];
			EntityExploration.State state = gameNode.Exploration[e.Empire];
			if (this.MustBeColonizedForConstellationOwnership(gameNode))
			{
				if (state >= EntityExploration.State.Revealed)
				{
					revealedCount++;
				}
				else
				{
					isFullyRevealed = false;
				}
			}
			if (!isFullyRevealed && revealedCount > 0)
			{
				break;
			}
		}
		// No revealed counting system gives Unrevealed. All of them revealed gives Revealed, a
		// first discovery if none is recorded, and a score event. Anything else gives
		// PartiallyRevealed; for example, three counting systems with two revealed.
		if (revealedCount == 0)
		{
			this.Exploration.SetState(e.Empire, EntityExploration.State.Unrevealed);
			return;
		}
		if (isFullyRevealed)
		{
			this.Exploration.SetState(e.Empire, EntityExploration.State.Revealed);
			if (this.DiscoverEmpire == null)
			{
				this.Discover(e.Empire);
			}
			Services.GetService<IEventService>().Notify(new ScoreProviderEvent(e.Empire, ScoreProviderEvent.ConstellationFullyDiscovered));
			return;
		}
		this.Exploration.SetState(e.Empire, EntityExploration.State.PartiallyRevealed);
	}

	private List<GameEntityGUID> serializeNodeGuids;

	private int discoverEmpireIndex = -1;

	private string lastLocalizedName = string.Empty;

	private string lastName = string.Empty;

	private int starSystemNodesToColonizeForConstellationOwnershipCount = -1;
}
