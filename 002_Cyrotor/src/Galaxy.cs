/*
 * Holds the galaxy map: nodes, links, constellations, home positions, luxury and faction tables,
 * and its size, scale and bounds. The serialize methods read or write it from a save and fill
 * defaults for fields that older versions lack. Initialize gives each link, node and constellation
 * a reference to this galaxy and derives the empire count. Load registers entities, marks home
 * nodes, applies the game-speed planet descriptor and subscribes to player and end-turn events;
 * Release undoes that. At runtime the galaxy answers node, link and luxury lookups, and it clears
 * encounter-planning marks when a player leaves or a turn ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

[SerializationVersion(5u)]
public class Galaxy : ISerializable
{
	/// <summary>
	/// Filled from EmpireDescriptorNames on the first read of EmpireDescriptors and then kept;
	/// later changes to the names do not rebuild it.
	/// </summary>
	private List<SimulationDescriptor> empireDescriptors;
	private IPlayerRepositoryService playerRepositoryService;
	private IEndTurnService endTurnService;

	public Galaxy()
	{
	}

	void ISerializable.SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Seed = serializer.SerializeAttribute<uint>("Seed", this.Seed);
	}

	void ISerializable.SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.GameNodes = serializer.SerializeElement<GameNode>("GameNodes", this.GameNodes, "Node", SerializationOption.SerializeTypeName | SerializationOption.Mandatory);
		this.Links = serializer.SerializeElement<Link>("Links", this.Links, "Link", SerializationOption.SerializeTypeName | SerializationOption.Mandatory);
		this.Constellations = serializer.SerializeElement<Constellation>("Constellations", this.Constellations, "Constellation");
		this.StartingPositions = serializer.SerializeElement<int>("HomeSystems", this.StartingPositions, "HomeSystem");
		this.Size = serializer.SerializeElement<SerializableVector3>("Size", new SerializableVector3(this.Size));
		this.Scale = serializer.SerializeElement<SerializableVector3>("Scale", new SerializableVector3(this.Scale));
		// Bounds is saved as its two corners. It is rebuilt through a local copy because Bounds is
		// a struct property, and calling SetMinMax on the property itself would change only a
		// temporary copy.
		SerializableVector3 boundsMin = serializer.SerializeElement<SerializableVector3>("BoundsMin", this.Bounds.min);
		SerializableVector3 boundsMax = serializer.SerializeElement<SerializableVector3>("BoundsMax", this.Bounds.max);
		Bounds bounds = this.Bounds;
		bounds.SetMinMax(boundsMin, boundsMax);
		this.Bounds = bounds;
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			// Saves from version 1 on hold the luxury table; older ones get the fixed set built
			// below.
			this.LuxuryInfos = serializer.SerializeElement<StaticString, LuxuryInfo>("LuxuryInfos", this.LuxuryInfos);
		}
		else
		{
			this.LuxuryInfos = new Dictionary<StaticString, LuxuryInfo>();
			// Builds Luxury0 through Luxury24 without indices 2, 5, 9 and 21, which gives 21
			// entries.
			for (int i = 0; i <= 24; i++)
			{
				if (i == 2 || i == 5 || i == 9 || i == 21)
				{
					continue;
				}
				string luxuryName = "Luxury" + i;
				this.LuxuryInfos.Add(luxuryName, new LuxuryInfo(luxuryName));
			}
		}
		// Saves before version 2 get a scale of one on every axis, overwriting the value read
		// above.
		if (versionNumber < 2u)
		{
			this.Scale = new Vector3(1f, 1f, 1f);
		}
		// Strict comparisons: minor factions are read from version 3 on and major factions from
		// version 5 on; lower versions get empty tables.
		if (versionNumber > 2u)
		{
			this.MinorFactions = serializer.SerializeElement<int, StaticString>("MinorFactions", this.MinorFactions);
		}
		else
		{
			this.MinorFactions = new Dictionary<int, StaticString>();
		}
		if (versionNumber > 4u)
		{
			this.MajorFactions = serializer.SerializeElement<int, StaticString>("MajorFactions", this.MajorFactions);
		}
		else
		{
			this.MajorFactions = new Dictionary<int, StaticString>();
		}
		// Read only from version 6 on; any lower version gets an empty list.
		if (versionNumber > 5u)
		{
			this.EmpireDescriptorNames = serializer.SerializeElement<StaticString>("EmpireDescriptors", this.EmpireDescriptorNames);
		}
		else
		{
			this.EmpireDescriptorNames = new List<StaticString>();
		}
	}

	public event EventHandler<PlanetColonizationEventArgs> OnPlanetColonization;

	public uint Seed { get; set; }

	public GameNode[] GameNodes { get; set; }

	/// <summary>
	/// Lazily yields the nodes that are StarSystemNodes, in array order; SpecialNodes below does
	/// the same for SpecialNode.
	/// </summary>
	public IEnumerable<StarSystemNode> StarSystemNodes
	{
		get
		{
			for (int i = 0; i < this.GameNodes.Length; i++)
			{
				StarSystemNode starSystemNode = this.GameNodes[i] as StarSystemNode;
				if (starSystemNode != null)
				{
					yield return starSystemNode;
				}
			}
			yield break;
		}
	}

	public IEnumerable<SpecialNode> SpecialNodes
	{
		get
		{
			for (int i = 0; i < this.GameNodes.Length; i++)
			{
				SpecialNode specialNode = this.GameNodes[i] as SpecialNode;
				if (specialNode != null)
				{
					yield return specialNode;
				}
			}
			yield break;
		}
	}

	public Constellation[] Constellations { get; set; }

	public int[] StartingPositions { get; set; }

	public List<Link> Links { get; set; }

	public Dictionary<StaticString, LuxuryInfo> LuxuryInfos { get; set; }

	public Dictionary<int, StaticString> MajorFactions { get; set; }

	public Dictionary<int, StaticString> MinorFactions { get; set; }

	public List<StaticString> EmpireDescriptorNames { get; set; }

	public List<SimulationDescriptor> EmpireDescriptors
	{
		get
		{
			// Built once; names missing from the database are logged and skipped, so the list can
			// be shorter than EmpireDescriptorNames.
			if (this.empireDescriptors == null)
			{
				this.empireDescriptors = new List<SimulationDescriptor>();
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				for (int i = 0; i < this.EmpireDescriptorNames.Count; i++)
				{
					StaticString staticString = this.EmpireDescriptorNames[i];
					SimulationDescriptor item;
					if (!database.TryGetValue(staticString, out item))
					{
						Data.LogError("Could not retrieve SimulationDescriptor '{0}' in database", new object[]
						{
							staticString
						});
					}
					else
					{
						this.empireDescriptors.Add(item);
					}
				}
			}
			return this.empireDescriptors;
		}
	}

	public Vector3 Size { get; set; }

	public Vector3 Scale { get; set; }

	public Bounds Bounds { get; set; }

	public int EmpireCount { get; private set; }

	public void Initialize()
	{
		Game.AssertNotNull(this.Links);
		Game.AssertNotNull(this.GameNodes);
		Game.AssertNotNull(this.Constellations);
		// Two more slots than there are home positions; for example, 6 home systems give 8. Load
		// later replaces this value with the game's empire count.
		this.EmpireCount = this.StartingPositions.Length + 2;
		// Links, then nodes, then constellations get a reference to this galaxy; unlike Load, this
		// registers nothing.
		foreach (Link link in this.Links)
		{
			Game.AssertNotNull(link);
			link.Initialize(this);
		}
		foreach (GameNode gameNode in this.GameNodes)
		{
			Game.AssertNotNull(gameNode);
			gameNode.Initialize(this);
		}
		foreach (Constellation constellation in this.Constellations)
		{
			Game.AssertNotNull(constellation);
			constellation.Initialize(this);
		}
	}

	public void Load(Game game)
	{
		this.EmpireCount = game.EmpiresCount;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		foreach (Link link in this.Links)
		{
			Game.AssertNotNull(link);
			link.Load(this);
		}
		foreach (Constellation constellation in this.Constellations)
		{
			Game.AssertNotNull(constellation);
			// Registration is skipped for a GUID that is already present, so each entity is
			// registered at most once across repeated loads.
			if (!gameEntityRepositoryService.Contains(constellation.GUID))
			{
                gameEntityRepositoryService.Register(constellation);
			}
		}
		foreach (GameNode gameNode in this.GameNodes)
		{
			Game.AssertNotNull(gameNode);
			gameNode.Load(this);
			if (!gameEntityRepositoryService.Contains(gameNode.GUID))
			{
                gameEntityRepositoryService.Register(gameNode);
			}
		}
		// Home position i holds the node index of empire i's home. For example, StartingPositions
		// {12, 40} marks node 12 discovered for empire 0 and node 40 for empire 1.
		for (int i = 0; i < this.StartingPositions.Length; i++)
		{
			GameNode homeNode = this.GameNodes[this.StartingPositions[i]];
			homeNode.DiscoveryStatuses[i] = true;
		}
		foreach (Constellation constellation in this.Constellations)
		{
			Game.AssertNotNull(constellation);
			constellation.Load(this);
		}
		foreach (Link link in this.Links)
		{
			if (!gameEntityRepositoryService.Contains(link.GUID))
			{
                gameEntityRepositoryService.Register(link);
			}
		}
		foreach (KeyValuePair<StaticString, LuxuryInfo> luxuryEntry in this.LuxuryInfos)
		{
			MajorEmpire.AddWatchedLuxury(luxuryEntry.Value.Name);
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database);
		SimulationDescriptor descriptor;
		// The descriptor name is built from the game speed's text. When no descriptor has that
		// name, planets keep their current descriptor. Otherwise each planet in a constellation's
		// star systems swaps to it, and each system is refreshed after its planets.
		if (database.TryGetValue(string.Format("PlanetGameSpeed{0}", game.GameSpeed), out descriptor))
		{
			for (int j = 0; j < this.Constellations.Length; j++)
			{
				foreach (StarSystemNode starSystemNode in this.Constellations[j].StarSystemNodes)
				{
					for (int k = 0; k < starSystemNode.Planets.Count; k++)
					{
						starSystemNode.Planets[k].SwapDescriptor(descriptor);
					}
					starSystemNode.Refresh(false);
				}
			}
		}
		this.playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
		Game.AssertNotNull(this.playerRepositoryService);
		// Both handlers stay attached until Release removes them, and the services keep a
		// reference to this galaxy until then.
		this.playerRepositoryService.OnChange += new EventHandler<PlayerRepositoryChangeEventArgs>(this.PlayerRepositoryService_OnChange);
		this.endTurnService = Services.GetService<IEndTurnService>();
		Game.AssertNotNull(this.endTurnService);
		this.endTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
	}

	public void Release()
	{
		// Each constellation, node, link and luxury is released first. Constellations and nodes
		// then become empty arrays, so node loops and IsPositionValid still run, while links,
		// luxuries and the faction and descriptor-name tables become null.
		for (int i = 0; i < this.Constellations.Length; i++)
		{
			Game.AssertNotNull(this.Constellations[i]);
			this.Constellations[i].Release();
		}
		for (int j = 0; j < this.GameNodes.Length; j++)
		{
			Game.AssertNotNull(this.GameNodes[j]);
			this.GameNodes[j].Release();
		}
		for (int k = 0; k < this.Links.Count; k++)
		{
			Game.AssertNotNull(this.Links[k]);
			this.Links[k].Release();
		}
		foreach (KeyValuePair<StaticString, LuxuryInfo> luxuryEntry in this.LuxuryInfos)
		{
			Game.AssertNotNull(luxuryEntry.Value);
			luxuryEntry.Value.Release();
		}
		this.Constellations = new Constellation[0];
		this.GameNodes = new GameNode[0];
		this.Links = null;
		this.StartingPositions = null;
		this.LuxuryInfos = null;
		this.MajorFactions = null;
		this.MinorFactions = null;
		this.EmpireDescriptorNames = null;
		// Handlers are removed only when Load stored the service.
		if (this.playerRepositoryService != null)
		{
			this.playerRepositoryService.OnChange -= this.PlayerRepositoryService_OnChange;
			this.playerRepositoryService = null;
		}
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			this.endTurnService = null;
		}
	}

	public void NotifyPlanetColonization(Empire empire, Planet planet)
	{
		if (this.OnPlanetColonization != null)
		{
			this.OnPlanetColonization(this, new PlanetColonizationEventArgs(empire, planet));
		}
	}

	public bool IsPositionValid(NodePosition position)
	{
		Game.AssertNotNull(this.GameNodes);
		return position.NodeIndex >= 0 && position.NodeIndex < this.GameNodes.Length;
	}

	public GameNode GetGameNode(NodePosition position)
	{
		Game.AssertNotNull(this.GameNodes);
		// Uses the same range rule as IsPositionValid, but an out-of-range index throws instead of
		// returning false.
		if (position.NodeIndex < 0 || position.NodeIndex >= this.GameNodes.Length)
		{
			throw new ArgumentException("The position must be valid.");
		}
		return this.GameNodes[position.NodeIndex];
	}

	public IEnumerable<string> GetLuxuryNames()
	{
		return from x in this.LuxuryInfos
			select x.Key.ToString();
	}

	public bool IsLuxuryExistent(StaticString luxuryName)
	{
		return this.LuxuryInfos.ContainsKey(luxuryName);
	}

	public LuxuryState GetLuxuryState(StaticString luxuryName, Empire empire)
	{
		if (!this.LuxuryInfos.ContainsKey(luxuryName))
		{
			return LuxuryState.Inexistent;
		}
		return this.LuxuryInfos[luxuryName].GetState(empire);
	}

	public void SetLuxuryState(StaticString luxuryName, Empire empire, LuxuryState luxuryState)
	{
		if (!this.LuxuryInfos.ContainsKey(luxuryName))
		{
			return;
		}
		LuxuryInfo luxuryInfo = this.LuxuryInfos[luxuryName];
		// Unknown luxury names were ignored above. The discovered event is sent only when the
		// state steps from below Owned to Owned or above; repeated or lowering updates stay
		// silent.
		if (luxuryInfo.GetState(empire) < LuxuryState.Owned && luxuryState >= LuxuryState.Owned)
		{
			IEventService eventService = Services.GetService<IEventService>();
			Game.AssertNotNull(eventService);
			eventService.Notify(new EventLuxuryDiscovered(empire, luxuryName));
		}
		luxuryInfo.SetState(empire, luxuryState);
	}

	public Link GetLink(NodePosition extremity1, NodePosition extremity2)
	{
		// Linear search that matches the two positions in either order and returns the first link
		// found, or null. If both arguments are the same position, any link touching that node
		// matches.
		for (int i = 0; i < this.Links.Count; i++)
		{
			if (this.Links[i].ExtremityNode1.NodePosition == extremity1 || this.Links[i].ExtremityNode2.NodePosition == extremity1)
			{
				if (this.Links[i].ExtremityNode1.NodePosition == extremity2 || this.Links[i].ExtremityNode2.NodePosition == extremity2)
				{
					Link result = this.Links[i];
					return result;
				}
			}
		}
		return null;
	}

	private void PlayerRepositoryService_OnChange(object sender, PlayerRepositoryChangeEventArgs e)
	{
		// Only removals matter. Any node still marked as planned by the leaving empire is logged
		// and reset to -1, the same value the end-turn handler uses to clear the mark.
		if (e.Action != PlayerRepositoryChangeAction.Remove)
		{
			return;
		}
		int index = e.Player.Empire.Index;
		for (int i = 0; i < this.GameNodes.Length; i++)
		{
			GameNode gameNode = this.GameNodes[i];
			if (gameNode.EmpirePlanningEncounterIndex == index)
			{
				Game.LogWarning("Player {0} has left but node {1} still considered it as planning an encounter.", new object[]
				{
					e.Player,
					gameNode
				});
				gameNode.EmpirePlanningEncounterIndex = -1;
			}
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// At the end of each turn, every node's encounter-planning mark is cleared, whichever
		// empire set it.
		if (e.GameClientStateType != typeof(GameClientState_Turn_End))
		{
			return;
		}
		for (int i = 0; i < this.GameNodes.Length; i++)
		{
			this.GameNodes[i].EmpirePlanningEncounterIndex = -1;
		}
	}
}
