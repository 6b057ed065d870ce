/*
 * Turns a procedurally generated galaxy, held as a hierarchy of Unity components, into runtime
 * galaxy data: constellations, game nodes, planets, links, luxuries, empire descriptors and
 * faction tables. ParseGalaxy drives the walk. It calls ParseConstellation, which passes each
 * generator node to ParseGameNode and on down to the star system, special node, planet and slot
 * parsers. Each parser turns tags on the generator item into entries looked up by that name in a
 * game database. Node indices, galaxy bounds and home or starting node records build up in
 * instance fields while nodes are parsed, and ParseGalaxy reads them back afterwards;
 * constellations must therefore be parsed before links. Each created entity gets a GUID from the
 * repository service and is registered with it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Generator;
using Generator.Items;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GalaxyGeneratorParser : IDisposable
{
    /// <summary>
    /// These trait names are tested against each empire's faction traits to fill the major and
    /// minor faction tables; QuestNodeRank names the score read from each star system's generator
    /// node.
    /// </summary>
    private static readonly StaticString IsMinorFactionTrait = "IsMinorFaction";
    private static readonly StaticString IsMajorFactionTrait = "IsMajorFaction";
    private static readonly StaticString QuestNodeRank = new StaticString("QuestNodeRank");

    private bool disposed;

    /// <summary>
    /// Taken at construction; its Target supplies every GUID and receives every registration made
    /// while parsing.
    /// </summary>
    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

    private GenerationManager generationManager;

    /// <summary>
    /// The index handed to the next parsed node. It advances only when a node is actually created,
    /// so indices run contiguously from 0 across all constellations and match the slots of
    /// Galaxy.GameNodes.
    /// </summary>
    private int nodeNextIndex;

    /// <summary>
    /// Counts every HomeSystem or StartingNode tag seen, whether or not the node carries an
    /// EmpireItem; it sizes Galaxy.StartingPositions.
    /// </summary>
    private int startingNodesCount;

    /// <summary>
    /// Holds only the home or starting nodes that do carry an EmpireItem. ParseGalaxy asserts this
    /// list is as long as startingNodesCount, so each such node is expected to carry one.
    /// </summary>
    private List<StartingNodeData> startingNodes = new List<StartingNodeData>();

    /// <summary>
    /// Bounds start at the origin, so the final box always contains (0, 0, 0): nodes only at x 5
    /// and x 10 give a min x of 0, not 5.
    /// </summary>
    private Vector3 galaxyBoundMin = new Vector3(0f, 0f, 0f);

    private Vector3 galaxyBoundMax = new Vector3(0f, 0f, 0f);

    /// <summary>
    /// Pairs a home or starting node with the Id of the empire in its EmpireItem; ParseGalaxy uses
    /// that Id as an index into Galaxy.StartingPositions.
    /// </summary>
    public struct StartingNodeData
    {
        public GameNode Node;

        public Int32 EmpireIndex;

        public StartingNodeData(GameNode node, int empireIndex)
        {
            this.Node = node;
            this.EmpireIndex = empireIndex;
        }
    }

    /// <summary>
    /// The generation manager supplies the seed and, through its GridGeometryManager component, the
    /// galaxy scale.
    /// </summary>
    public GalaxyGeneratorParser(GenerationManager generationManager)
    {
        this.gameEntityRepository = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        this.generationManager = generationManager;
    }

    /// <summary>
    /// Frees the resources.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Builds the galaxy in a fixed order: constellations and their nodes, then the flat node array
    /// and starting positions, bounds and scale, then links, luxuries, empire descriptors and
    /// faction tables. A null input returns null.
    /// </summary>
    public Galaxy ParseGalaxy(Generator.Galaxy generatorGalaxy)
    {
        if (generatorGalaxy == null)
        {
            return null;
        }

        Galaxy galaxy = new Galaxy();
        galaxy.Seed = (uint)generationManager.Context.Seed;
        Generator.Constellation[] generatorConstellations = generatorGalaxy.GetComponentsInChildren<Generator.Constellation>();
        if (generatorConstellations != null)
        {
            galaxy.Constellations = new Constellation[generatorConstellations.Length];
            int numberOfNodes = 0;
            for (int i = 0; i < generatorConstellations.Length; i++)
            {
                // ParseConstellation takes node indices from nodeNextIndex, so constellations are
                // handled in array order and their nodes receive ascending indices.
                galaxy.Constellations[i] = this.ParseConstellation(generatorConstellations[i]);

                // Update the number of nodes.
                numberOfNodes += galaxy.Constellations[i].GameNodes.Count;
            }

            // The total node count equals the number of indices handed out, so every node's
            // NodeIndex fits this array exactly.
            galaxy.GameNodes = new GameNode[numberOfNodes];
            galaxy.StartingPositions = new int[this.startingNodesCount];

            // Fails when a home or starting tag was seen on a node without an EmpireItem, since
            // only the count grows in that case.
            Game.Assert(this.startingNodes.Count == this.startingNodesCount);

            for (int i = 0; i < galaxy.Constellations.Length; i++)
            {
                Constellation constellation = galaxy.Constellations[i];
                for (int j = 0; j < constellation.GameNodes.Count; j++)
                {
                    GameNode gameNode = constellation.GameNodes[j];
                    // Each node goes to its own index rather than to the loop position; for
                    // constellations of 3 and 2 nodes, indices 0-2 and 3-4 fill the array.
                    galaxy.GameNodes[gameNode.NodePosition.NodeIndex] = gameNode;
                }
            }

            // StartingPositions maps empire Id to node index. Ids below 0, or not below
            // startingNodesCount, are skipped, and entries no node claims keep the default 0. With
            // empires 0, 1 and 2 on nodes 7, 12 and 20, the array becomes [7, 12, 20].
            for (int i = 0; i < this.startingNodes.Count; i++)
            {
                if (0 <= this.startingNodes[i].EmpireIndex)
                {
                    if (this.startingNodes[i].EmpireIndex < this.startingNodesCount)
                    {
                        galaxy.StartingPositions[this.startingNodes[i].EmpireIndex] = this.startingNodes[i].Node.NodePosition.NodeIndex;
                    }
                }
            }

            galaxy.Bounds.SetMinMax(this.galaxyBoundMin, this.galaxyBoundMax);

            // Size is the extent of the x/z bounding box; its y is always 0 because
            // UpdateGalaxyBoundsFromPosition writes only x and z.
            galaxy.Size = this.galaxyBoundMax - this.galaxyBoundMin;

            GridGeometryManager gridGeometry = generationManager.GetComponent<GridGeometryManager>();
            if (gridGeometry != null)
            {
                // Only x and z are scaled by the grid geometry's galaxy size factor; without a
                // GridGeometryManager the scale stays 1.
                galaxy.Scale = new Vector3(gridGeometry.OverallGalaxySizeFactor, 1f, gridGeometry.OverallGalaxySizeFactor);
            }
            else
            {
                galaxy.Scale = new Vector3(1f, 1f, 1f);
            }
        }

        // Links are parsed after the node array is filled because ParseLink looks up both ends in
        // galaxy.GameNodes; links whose ends are not found are dropped.
        Generator.Items.Link[] generatorLinks = generatorGalaxy.GetComponentsInChildren<Generator.Items.Link>();
        if (generatorLinks != null)
        {
            galaxy.Links = new List<Link>(generatorLinks.Length);
            for (int i = 0; i < generatorLinks.Length; i++)
            {
                Link gameLink = this.ParseLink(galaxy, generatorLinks[i]);
                if (gameLink != null)
                {
                    galaxy.Links.Add(gameLink);
                }
            }
        }

        Generator.Items.Slot[] generatorSlots = generatorGalaxy.GetComponentsInChildren<Generator.Items.Slot>();

        // Parse luxuries.
        galaxy.LuxuryInfos = new Dictionary<StaticString, LuxuryInfo>();
        for (int i = 0; i < generatorSlots.Length; i++)
        {
            List<string> tags = generatorSlots[i].tags;

            // A luxury slot names its luxury with the first tag that is not the LuxuryAssigned
            // marker; slots without the marker, or with no other tag, are ignored.
            if (!tags.Contains("LuxuryAssigned"))
            {
                continue;
            }

            StaticString acquiredTag = null;

            for (int j = 0; j < tags.Count; j++)
            {
                if (tags[j] != "LuxuryAssigned")
                {
                    acquiredTag = tags[j];
                    break;
                }
            }

            if (string.IsNullOrEmpty(acquiredTag))
            {
                continue;
            }

            // Dictionary.Add throws on a repeated key, so each luxury name may appear on only one
            // slot.
            galaxy.LuxuryInfos.Add(acquiredTag, new LuxuryInfo(acquiredTag));
        }

        // Get empire descriptors.
        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

        Game.AssertNotNull(simulationDescriptorDatabase);

        galaxy.EmpireDescriptorNames = new List<StaticString>();
        for (int i = 0; i < generatorSlots.Length; i++)
        {
            List<string> tags = generatorSlots[i].tags;
            if (!tags.Contains("EmpireDescriptor"))
            {
                continue;
            }

            // Every non-marker tag of an EmpireDescriptor slot is kept if the simulation
            // descriptor database knows it and is logged as a warning otherwise. One slot may
            // contribute several names, and repeats across slots are all kept.
            for (int j = 0; j < tags.Count; j++)
            {
                if (tags[j] != "EmpireDescriptor")
                {
                    if (simulationDescriptorDatabase.ContainsKey(tags[j]))
                    {
                        galaxy.EmpireDescriptorNames.Add(tags[j]);
                    }
                    else
                    {
                        Game.LogWarning("Could not retrieve SimulationDescriptor '{0}' in database", new object[] { tags[j] });
                    }
                }
            }
        }

        // Faction tables are keyed by empire Id. An empire with both traits appears in both
        // tables, and a repeated Id overwrites the earlier entry.
        EmpireItem[] generatorEmpires = generatorGalaxy.GetComponentsInChildren<EmpireItem>();
        galaxy.MajorFactions = new Dictionary<int, StaticString>();
        for (int i = 0; i < generatorEmpires.Length; i++)
        {
            Generator.EmpireData empireData = generatorEmpires[i].Empire;
            if (empireData.Faction.Traits.Contains(GalaxyGeneratorParser.IsMajorFactionTrait))
            {
                galaxy.MajorFactions[empireData.Id] = empireData.Faction.Name;
            }
        }

        galaxy.MinorFactions = new Dictionary<int, StaticString>();
        for (int i = 0; i < generatorEmpires.Length; i++)
        {
            Generator.EmpireData empireData = generatorEmpires[i].Empire;
            if (empireData.Faction.Traits.Contains(GalaxyGeneratorParser.IsMinorFactionTrait))
            {
                galaxy.MinorFactions[empireData.Id] = empireData.Faction.Name;
            }
        }

        return galaxy;
    }

    /// <summary>
    /// Linear search that returns the first node with a matching generator Id, or null when none
    /// matches; each call scans all nodes.
    /// </summary>
    private static GameNode GetGameNodeByGalaxyGeneratorId(GameNode[] nodes, int galaxyGeneratorId)
    {
        for (int i = 0; i < nodes.Length; i++)
        {
            if (nodes[i].GalaxyGeneratorId == galaxyGeneratorId)
            {
                return nodes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The constellation's GUID is generated before its nodes, and the constellation is registered
    /// only after all its nodes have been added.
    /// </summary>
    private Constellation ParseConstellation(Generator.Constellation generatorConstellation)
    {
        GameEntityGUID constellationGUID = this.gameEntityRepository.Target.GenerateGUID();
        Constellation constellation = new Constellation(constellationGUID);
        if (string.IsNullOrEmpty(generatorConstellation.Name))
        {
            // A null or empty name falls back to this fixed name key.
            constellation.Name = "%ConstellationName1";
        }
        else
        {
            constellation.Name = generatorConstellation.Name;
        }

        Generator.Items.Node[] generatorNodes = generatorConstellation.GetComponentsInChildren<Generator.Items.Node>();
        if (generatorNodes != null)
        {
            for (int i = 0; i < generatorNodes.Length; i++)
            {
                // The node receives the current index, which is used up only if parsing yields a
                // node; a node of unknown type leaves the index for the next one.
                GameNode gameNode = this.ParseGameNode(new NodePosition(this.nodeNextIndex), constellation, generatorNodes[i]);
                if (gameNode != null)
                {
                    constellation.AddNode(gameNode);

                    this.nodeNextIndex++;
                }
            }
        }

        this.gameEntityRepository.Target.Register(constellation);

        return constellation;
    }

    /// <summary>
    /// Node type comes from tags, with NodeTypeStarSystem checked before NodeTypeSpecialNode. A
    /// node with neither yields null, gets no slots, bounds or registration, and is skipped by the
    /// caller.
    /// </summary>
    private GameNode ParseGameNode(NodePosition nodePosition, Constellation constellation, Generator.Items.Node generatorNode)
    {
        GameNode gameNode = null;

        if (generatorNode.tags.Contains("NodeTypeStarSystem"))
        {
            gameNode = this.ParseStarSystemNode(nodePosition, constellation, generatorNode);
        }
        else if (generatorNode.tags.Contains("NodeTypeSpecialNode"))
        {
            gameNode = this.ParseSpecialNode(nodePosition, constellation, generatorNode);
        }

        if (gameNode != null)
        {
            // Slots are applied once the node exists, so encounter entities and global effects
            // attach to the finished node.
            Generator.Items.Slot[] generatorSlots = generatorNode.GetComponentsInChildren<Generator.Items.Slot>();
            if (generatorSlots != null)
            {
                for (int i = 0; i < generatorSlots.Length; i++)
                {
                    this.ParseGameNodeSlot(gameNode, generatorSlots[i]);
                }
            }

            this.UpdateGalaxyBoundsFromPosition(gameNode.GalaxyPosition);

            // Stored so that ParseLink can later resolve link ends back to game nodes.
            gameNode.GalaxyGeneratorId = generatorNode.Id;

            this.gameEntityRepository.Target.Register(gameNode);
        }

        return gameNode;
    }

    private StarSystemNode ParseStarSystemNode(NodePosition nodePosition, Constellation constellation, Generator.Items.Node generatorNode)
    {
        IDatabase<NodeVisibilityConditionsDefinition> nodeVisibilityConditionsDefinitionDatabase = Databases.GetDatabase<NodeVisibilityConditionsDefinition>(false);

        Game.AssertNotNull(nodeVisibilityConditionsDefinitionDatabase);

        NodeVisibilityConditionsDefinition nodeVisibilityConditionsDefinition = null;
        // The first tag found in the visibility conditions database supplies the definition and
        // ends the search.
        for (int i = 0; i < generatorNode.tags.Count; i++)
        {
            if (nodeVisibilityConditionsDefinitionDatabase.TryGetValue(generatorNode.tags[i], out nodeVisibilityConditionsDefinition))
            {
                break;
            }
        }

        GameEntityGUID starSystemGUID = this.gameEntityRepository.Target.GenerateGUID();
        float radius = 2f;
        // Generator nodes lie in the x/y plane while the game uses x/z: a generator position of
        // (3, 7) becomes (3, 0, 7).
        Vector3 galaxyPosition = new Vector3(generatorNode.transform.position.x, 0f, generatorNode.transform.position.y);
        StarSystemNode starSystemNode = new StarSystemNode(starSystemGUID, nodePosition, galaxyPosition, radius, generatorNode.name, constellation, nodeVisibilityConditionsDefinition);

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

        Game.AssertNotNull(simulationDescriptorDatabase);

        SimulationDescriptor simulationDescriptor = null;
        // Each tag is checked for two separate things. Any tag found in the simulation descriptor
        // database becomes a descriptor of the star system, and a HomeSystem tag marks the system
        // as a home.
        for (int i = 0; i < generatorNode.tags.Count; i++)
        {
            string tag = generatorNode.tags[i];
            if (simulationDescriptorDatabase.TryGetValue(generatorNode.tags[i], out simulationDescriptor))
            {
                starSystemNode.SimulationObject.AddDescriptor(simulationDescriptor);
            }

            if (tag == "HomeSystem")
            {
                // Counted even when no EmpireItem is present, which then trips the assertion in
                // ParseGalaxy.
                this.startingNodesCount++;

                EmpireItem empire = generatorNode.GetComponentInChildren<EmpireItem>();
                if (empire != null)
                {
                    starSystemNode.HomeSystemEmpireIndex = empire.Empire.Id;
                    this.startingNodes.Add(new StartingNodeData(starSystemNode, empire.Empire.Id));
                }
                else
                {
                    // A HomeSystem node without an EmpireItem gets -2 instead of an empire Id and
                    // is not added to startingNodes.
                    starSystemNode.HomeSystemEmpireIndex = -2;
                }
            }
        }

        Orbit[] generatorOrbits = generatorNode.GetComponentsInChildren<Orbit>();
        if (generatorOrbits != null)
        {
            // Orbit order decides each planet's orbit number and name: the third Orbit component
            // becomes orbit 2, named "Planet 2".
            for (int i = 0; i < generatorOrbits.Length; i++)
            {
                Planet planet = this.ParsePlanet(starSystemNode, i, generatorOrbits[i]);
                starSystemNode.AttachPlanet(planet);
            }
        }

        starSystemNode.QuestNodeRank = generatorNode.GetScore(GalaxyGeneratorParser.QuestNodeRank);

        // Refreshed only after all descriptors and planets are attached.
        starSystemNode.Refresh(false);

        return starSystemNode;
    }

    private void ParseGameNodeSlot(GameNode gameNode, Generator.Items.Slot generatorSlot)
    {
        // EncounterEntity is checked first, so a slot tagged with both types only adds entities,
        // and a slot with neither type is ignored.
        if (generatorSlot.tags.Contains("SlotTypeEncounterEntity"))
        {
            this.ParseGameNodeEncounterEntitySlot(gameNode, generatorSlot);
        }
        else if (generatorSlot.tags.Contains("SlotTypeEncounterGlobalEffect"))
        {
            this.ParseGameNodeEncounterGlobalEffectSlot(gameNode, generatorSlot);
        }
    }

    private void ParseGameNodeEncounterEntitySlot(GameNode gameNode, Generator.Items.Slot generatorSlot)
    {
        IDatabase<EncounterEntityDefinition> encounterEntityDefinitionDatabase = Databases.GetDatabase<EncounterEntityDefinition>(false);

        Game.AssertNotNull(encounterEntityDefinitionDatabase);

        EncounterEntityDefinition encounterEntityDefinition;
        // Every matching tag adds a definition, so one slot may give a node several encounter
        // entities.
        for (int i = 0; i < generatorSlot.tags.Count; i++)
        {
            if (encounterEntityDefinitionDatabase.TryGetValue(generatorSlot.tags[i], out encounterEntityDefinition))
            {
                gameNode.AddEncounterEntityDefinition(encounterEntityDefinition);
            }
        }
    }

    private void ParseGameNodeEncounterGlobalEffectSlot(GameNode gameNode, Generator.Items.Slot generatorSlot)
    {
        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

        Game.AssertNotNull(simulationDescriptorDatabase);

        SimulationDescriptor simulationDescriptor;
        // Every tag found in the simulation descriptor database becomes an encounter global effect
        // on the node.
        for (int i = 0; i < generatorSlot.tags.Count; i++)
        {
            if (simulationDescriptorDatabase.TryGetValue(generatorSlot.tags[i], out simulationDescriptor))
            {
                gameNode.AddEncounterGlobalEffectDescriptor(simulationDescriptor);
            }
        }
    }

    private Planet ParsePlanet(StarSystemNode starSystemNode, int orbit, Generator.Items.Orbit generatorOrbit)
    {
        GameEntityGUID planetGUID = this.gameEntityRepository.Target.GenerateGUID();
        string name = "Planet " + orbit;
        Planet planet = new Planet(planetGUID, name, starSystemNode, orbit);

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

        Game.AssertNotNull(simulationDescriptorDatabase);

        SimulationDescriptor simulationDescriptor;
        for (int i = 0; i < generatorOrbit.tags.Count; i++)
        {
            if (simulationDescriptorDatabase.TryGetValue(generatorOrbit.tags[i], out simulationDescriptor))
            {
                // Descriptors of type PlanetAnomaly are not added to the planet from orbit tags.
                if (simulationDescriptor.Type == "PlanetAnomaly")
                {
                    continue;
                }

                planet.AddDescriptor(simulationDescriptor, false);
            }
        }

        // The planet is refreshed with its own descriptors before slots are parsed; each slot
        // parser refreshes it again after its own changes.
        planet.Refresh(false);

        Generator.Items.Slot[] generatorSlots = generatorOrbit.GetComponentsInChildren<Generator.Items.Slot>();
        if (generatorSlots != null)
        {
            for (int i = 0; i < generatorSlots.Length; i++)
            {
                this.ParsePlanetSlot(planet, generatorSlots[i]);
            }
        }

        // Registered last, after all slots are attached.
        this.gameEntityRepository.Target.Register(planet);

        return planet;
    }

    private void ParsePlanetSlot(Planet planet, Generator.Items.Slot generatorSlot)
    {
        // Slot types are tested in the order deposit, anomaly, curiosity, so only one parser runs
        // per slot.
        if (generatorSlot.tags.Contains("SlotTypeDeposit"))
        {
            this.ParsePlanetDepositSlot(planet, generatorSlot);
        }
        else if (generatorSlot.tags.Contains("SlotTypeAnomaly"))
        {
            this.ParsePlanetAnomalySlot(planet, generatorSlot);
        }
        else if (generatorSlot.tags.Contains("SlotTypeCuriosity"))
        {
            this.ParsePlanetCuriositySlot(planet, generatorSlot);
        }
    }

    private void ParsePlanetDepositSlot(Planet planet, Generator.Items.Slot generatorSlot)
    {
        IDatabase<ResourceDepositDefinition> resourceDepositDefinitionDatabase = Databases.GetDatabase<ResourceDepositDefinition>(false);

        Game.AssertNotNull(resourceDepositDefinitionDatabase);

        ResourceDepositDefinition resourceDepositDefinition;

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

        Game.AssertNotNull(simulationDescriptorDatabase);

        SimulationDescriptor simulationDescriptor;

        ResourceDeposit resourceDeposit = null;

        for (int i = 0; i < generatorSlot.tags.Count; i++)
        {
            // Only the first tag naming a deposit definition creates a deposit. Its index is the
            // planet's current deposit count, so the first deposit on a planet gets 0 and the
            // second gets 1.
            if (resourceDepositDefinitionDatabase.TryGetValue(generatorSlot.tags[i], out resourceDepositDefinition))
            {
                resourceDeposit = new ResourceDeposit(planet, resourceDepositDefinition, planet.ResourceDeposits.Count);
                // The deposit is loaded, given its definition's descriptors and refreshed before
                // it is added to the planet.
                resourceDeposit.Load(planet);

                foreach (SimulationDescriptor descriptor in resourceDepositDefinition.GetDescriptors())
                {
                    resourceDeposit.AddDescriptor(descriptor, false);
                }

                resourceDeposit.Refresh(false);

                planet.AddResourceDeposit(resourceDeposit);

                break;
            }
        }

        // Every deposit slot must carry a tag naming a deposit definition, since the loop below
        // uses the deposit.
        Game.AssertNotNull(resourceDeposit);

        // Any slot tag that is also a simulation descriptor is added on top of the definition's
        // own descriptors.
        for (int i = 0; i < generatorSlot.tags.Count; i++)
        {
            if (simulationDescriptorDatabase.TryGetValue(generatorSlot.tags[i], out simulationDescriptor))
            {
                resourceDeposit.AddDescriptor(simulationDescriptor, false);
            }
        }

        planet.Refresh(false);
    }

    private void ParsePlanetAnomalySlot(Planet planet, Generator.Items.Slot generatorSlot)
    {
        IDatabase<AnomalyDefinition> anomalyDefinitionDatabase = Databases.GetDatabase<AnomalyDefinition>(false);

        Game.AssertNotNull(anomalyDefinitionDatabase);

        AnomalyDefinition anomalyDefinition;
        // Each matching tag adds a separate anomaly to the planet.
        for (int i = 0; i < generatorSlot.tags.Count; i++)
        {
            if (anomalyDefinitionDatabase.TryGetValue(generatorSlot.tags[i], out anomalyDefinition))
            {
                Anomaly anomaly = new Anomaly(anomalyDefinition);
                planet.AddAnomaly(anomaly);
            }
        }

        planet.Refresh(false);
    }

    private void ParsePlanetCuriositySlot(Planet planet, Generator.Items.Slot generatorSlot)
    {
        IDatabase<CuriosityDefinition> curiosityDefinitionDatabase = Databases.GetDatabase<CuriosityDefinition>(false);

        Game.AssertNotNull(curiosityDefinitionDatabase);

        CuriosityDefinition curiosityDefinition = null;

        Curiosity curiosity = null;

        // Only the first tag naming a curiosity definition creates a curiosity, which gets its own
        // GUID and is registered at once.
        for (int i = 0; i < generatorSlot.tags.Count; i++)
        {
            if (curiosityDefinitionDatabase.TryGetValue(generatorSlot.tags[i], out curiosityDefinition))
            {
                // Create the curiosity.
                curiosity = planet.AddCuriosity(this.gameEntityRepository.Target.GenerateGUID(), curiosityDefinition, 24, null);
                this.gameEntityRepository.Target.Register(curiosity);

                break;
            }
        }

        // Finish by adding descriptors to the curiosity effect as required.
        if (curiosity != null && curiosity.CuriosityDefinition.SubCategory == "PlanetResource")
        {
            CuriosityEffect_ResourceDescriptors curiosityEffectResourceDescriptors = new CuriosityEffect_ResourceDescriptors();
            IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            Game.AssertNotNull(simulationDescriptorDatabase);
            SimulationDescriptor simulationDescriptor;
            for (int i = 0; i < generatorSlot.tags.Count; i++)
            {
                if (simulationDescriptorDatabase.TryGetValue(generatorSlot.tags[i], out simulationDescriptor))
                {
                    curiosityEffectResourceDescriptors.AddDescriptor(simulationDescriptor);
                }
            }
            curiosity.SetAdditionalEffect(curiosityEffectResourceDescriptors);
        }
    }

    private SpecialNode ParseSpecialNode(NodePosition nodePosition, Constellation constellation, Generator.Items.Node generatorNode)
    {
        IDatabase<SpecialNodeDefinition> specialNodeDefinitionDatabase = Databases.GetDatabase<SpecialNodeDefinition>(false);

        Game.AssertNotNull(specialNodeDefinitionDatabase);

        SpecialNodeDefinition specialNodeDefinition = null;

        // The first tag naming a special node definition is used; the assertion below requires
        // that one exists.
        for (int i = 0; i < generatorNode.tags.Count; i++)
        {
            if (specialNodeDefinitionDatabase.TryGetValue(generatorNode.tags[i], out specialNodeDefinition))
            {
                break;
            }
        }

        Game.AssertNotNull(specialNodeDefinition);

        GameEntityGUID specialNodeGUID = this.gameEntityRepository.Target.GenerateGUID();
        float nodeRadius = 2f;
        Vector3 galaxyPosition = new Vector3(generatorNode.transform.position.x, 0f, generatorNode.transform.position.y);

        SpecialNode specialNode = new SpecialNode(specialNodeGUID, nodePosition, galaxyPosition, nodeRadius, (StaticString)generatorNode.name, specialNodeDefinition, constellation);

        // Unlike star systems, special starting nodes store no empire index on the node itself;
        // they feed startingNodes and the count only.
        for (int i = 0; i < generatorNode.tags.Count; i++)
        {
            if (generatorNode.tags[i] == "StartingNode")
            {
                this.startingNodesCount++;

                EmpireItem empire = generatorNode.GetComponentInChildren<EmpireItem>();
                if (empire != null)
                {
                    this.startingNodes.Add(new StartingNodeData(specialNode, empire.Empire.Id));
                }
            }
        }

        return specialNode;
    }

    private Link ParseLink(Galaxy galaxy, Generator.Items.Link generatorLink)
    {
        // The GUID is drawn before the ends are checked, so a dropped link still uses one up.
        GameEntityGUID linkGUID = this.gameEntityRepository.Target.GenerateGUID();
        GameNode tipGameNode = GetGameNodeByGalaxyGeneratorId(galaxy.GameNodes, generatorLink.Tip.Id);
        GameNode tailGameNode = GetGameNodeByGalaxyGeneratorId(galaxy.GameNodes, generatorLink.Tail.Id);

        if (tipGameNode == null || tailGameNode == null)
        {
            return null;
        }

        Link link = null;

        // A Wormhole tag selects a wormhole link and any other link becomes a warp link; tip and
        // tail keep their generator roles.
        if (generatorLink.tags.Contains("Wormhole"))
        {
            link = new WormholeLink(linkGUID, tipGameNode.NodePosition, tailGameNode.NodePosition);
        }
        else
        {
            link = new WarpLink(linkGUID, tipGameNode.NodePosition, tailGameNode.NodePosition);
        }

        this.gameEntityRepository.Target.Register(link);

        return link;
    }

    /// <summary>
    /// Widens the x/z bounding box to include the position, ignoring y and storing it as 0. Bounds
    /// of (0,0)-(10,10) and a position of (-4, 0, 12) give (-4,0)-(10,12).
    /// </summary>
    private void UpdateGalaxyBoundsFromPosition(Vector3 position)
    {
        float minX = this.galaxyBoundMin.x;
        float minZ = this.galaxyBoundMin.z;
        float maxX = this.galaxyBoundMax.x;
        float maxZ = this.galaxyBoundMax.z;

        if (position.x < minX)
        {
            minX = position.x;
        }

        if (position.z < minZ)
        {
            minZ = position.z;
        }

        if (position.x > maxX)
        {
            maxX = position.x;
        }

        if (position.z > maxZ)
        {
            maxZ = position.z;
        }

        this.galaxyBoundMin = new Vector3(minX, 0f, minZ);
        this.galaxyBoundMax = new Vector3(maxX, 0f, maxZ);
    }

    /// <summary>
    /// Called from IDisposable.Dispose.
    /// </summary>
    /// <param name="disposing">Whether the resources are being disposed explicitly.</param>
    private void Dispose(bool disposing)
    {
        // Repeat calls return at once.
        if (this.disposed)
        {
            return;
        }

        // Only explicit disposal releases state and sets the flag. After it, generationManager and
        // the repository are null, so ParseGalaxy can no longer run on this instance.
        if (disposing)
        {
            this.startingNodes.Clear();

            this.generationManager = null;

            this.gameEntityRepository = null;

            this.disposed = true;
        }
    }

}
