using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Don't forget to register for serialization.
/// </summary>
public class SystemSupervisor : Cyrotor.Serialization.ISerializable
{
    /// <summary>
    /// Result of processing a system supervisor.
    /// </summary>
    public enum Result
    {
        OK,
        Error,
        /// <summary>
        /// The owner of the system is not an AI.
        /// </summary>
        NotAIController,
        /// <summary>
        /// Construction queue is not empty.
        /// </summary>
        QueueNotEmpty,
        /// <summary>
        /// No production buildings
        /// </summary>
        NoSuitableConstructible,
        /// <summary>
        /// No colonized planets.
        /// </summary>
        NoColonizedPlanets,
        /// <summary>
        /// No population.
        /// </summary>
        NoPopulation,
        NoPopulationMoved,
        IgnoreExploitedStarSystems
    }

    /// <summary>
    /// Stores info about a population from a race.
    /// </summary>
    private class SupervisorPopulation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SupervisorPopulation"/> class.
        /// </summary>
        /// <param name="population"></param>
        /// <param name="index"></param>
        public SupervisorPopulation(Population population, int index)
        {
            // Index is this entry's position in the populations list, which is also its column in
            // the weight matrix.
            this.Index = index;
            this.PopulationDefinition = population.PopulationDefinition;
            this.Affinity = population.Affinity;
            this.Count = population.Count;
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// Gets the population definition.
        /// </summary>
        public readonly PopulationDefinition PopulationDefinition;

        /// <summary>
        /// Gets the population affinity.
        /// </summary>
        public readonly StaticString Affinity;

        /// <summary>
        /// Gets the contextual weight sum.
        /// </summary>
        public float ContextualWeightSum;

        /// <summary>
        /// Gets the count of this population type.
        /// </summary>
        public int Count;
    }

    /// <summary>
    /// Stores info about the assigned populations for a planet.
    /// </summary>
    private class AssignedPopulation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssignedPopulation"/> class.
        /// </summary>
        /// <param name="index"></param>
        public AssignedPopulation(int index)
        {
            this.Index = index;
        }

        /// <summary>
        /// Gets the population index.
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// Gets the count of this population type.
        /// </summary>
        public int Count;

        /// <summary>
        /// Will contain the weight.
        /// </summary>
        public float ContextualWeight;
    }

    /// <summary>
    /// Stores a single population unit taken from an overpopulated planet.
    /// </summary>
    private struct OverPopulation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OverPopulation"/> struct.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="sourcePopulation"></param>
        public OverPopulation(int index, AssignedPopulation sourcePopulation)
        {
            // Each instance stands for exactly one population unit. Index is copied from the
            // source assignment, so it always names the same population column.
            this.Index = index;
            this.SourcePopulation = sourcePopulation;
        }

        /// <summary>
        /// Gets the population index.
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// Gets the assigned population this unit comes from.
        /// </summary>
        public readonly AssignedPopulation SourcePopulation;
    }

    /// <summary>
    /// Stores info about a planet.
    /// </summary>
    private class SupervisorPlanet : ISupervisorGainProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SupervisorPlanet"/> class.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="systemSupervisorDefinition"></param>
        /// <param name="colonizedPlanet"></param>
        public SupervisorPlanet(int index, SystemSupervisorDefinition systemSupervisorDefinition, ColonizedPlanet colonizedPlanet)
        {
            // Index is the position in PlanetsColonized. CreatePlanets sorts the array afterwards,
            // so Index and array position can differ.
            this.Index = index;
            this.PlanetGUID = colonizedPlanet.GUID;
            // SupervisorGains runs parallel to the definition's Gains, one entry per defined gain,
            // in the same order.
            this.SupervisorGains = new SupervisorGain[systemSupervisorDefinition.Gains.Length];
            for (int i = 0; i < systemSupervisorDefinition.Gains.Length; i++)
            {
                string propertyName = SupervisorPlanet.GetPlanetResourcePropertyNameFromGain(systemSupervisorDefinition.Gains[i].Name);
                // A planet without the matching raw property contributes a gain of 0 instead of
                // failing.
                if (colonizedPlanet.HasProperty(propertyName))
                {
                    this.SupervisorGains[i] = new SupervisorGain(systemSupervisorDefinition.Gains[i].Name, colonizedPlanet.GetPropertyValue(propertyName));
                }
                else
                {
                    this.SupervisorGains[i] = new SupervisorGain(systemSupervisorDefinition.Gains[i].Name, 0);
                }
            }
            // FinalWeight uses only the planet's raw resources. Population affinity is added later
            // in the weight matrix.
            this.FinalWeight = systemSupervisorDefinition.ComputeGainWeight(this);
            this.MaxPopulation = colonizedPlanet.MaxPopulation;

            float populationPercentForOverPopulation = colonizedPlanet.GetPropertyValue(SimulationProperties.Planet.PopulationPercentForOverPopulation);
            // The threshold is rounded down. For example, MaxPopulation 10 with a factor of 0.75
            // gives 7.
            this.MaxPopulationUnderOverpopulation = UnityEngine.Mathf.FloorToInt(this.MaxPopulation * populationPercentForOverPopulation);

            this.PlanetType = colonizedPlanet.GetDescriptorNameFromType("PlanetType");
            Game.Assert(!StaticString.IsNullOrEmpty(PlanetType));
        }

        /// <summary>
        /// Gets the index of this instance in the array.
        /// </summary>
        public readonly int Index;

        /// <summary>
        /// Gets the pending population count.
        /// </summary>
        public int PendingPopulationCount;

        /// <summary>
        /// Gets the maximum population of this planet.
        /// </summary>
        public readonly int MaxPopulation;

        /// <summary>
        /// Gets the maximum population that this planet can support before starting to overpopulated (<see cref="ColonizedPlanet.MaxPopulation"/>)
        /// </summary>
        public readonly int MaxPopulationUnderOverpopulation;

        /// <summary>
        /// Gets the planet type.
        /// </summary>
        public readonly StaticString PlanetType;

        /// <summary>
        /// Gets the guid of the planet.
        /// </summary>
        public readonly GameEntityGUID PlanetGUID;

        /// <summary>
        /// Gets the weight corresponding to this planet resources.
        /// </summary>
        public readonly float FinalWeight;

        /// <summary>
        /// Gets the assigned populations on this planet.
        /// </summary>
        public readonly List<AssignedPopulation> AssignedPopulations = new List<AssignedPopulation>();

        /// <summary>
        /// Gets a value indicating whether the planet is overpopulated or not.
        /// </summary>
        public bool IsOverpopulated
        {
            // Strictly above the threshold, so a planet sitting exactly on it is not yet
            // overpopulated.
            get { return this.PendingPopulationCount > this.MaxPopulationUnderOverpopulation; }
        }

        /// <summary>
        /// True exactly at the threshold, where one more unit would make the planet overpopulated.
        /// </summary>
        public bool IsAlmostOverpopulated
        {
            get { return this.PendingPopulationCount == this.MaxPopulationUnderOverpopulation; }
        }

        /// <summary>
        /// Gets a value indicating whether the planet is full.
        /// </summary>
        public bool IsFull
        {
            // Uses >= so a count pushed past MaxPopulation still reads as full.
            get { return this.PendingPopulationCount >= this.MaxPopulation; }
        }

        public SupervisorGain[] SupervisorGains { get; private set; }

        private static string GetPlanetResourcePropertyNameFromGain(StaticString gainName)
        {
            // For example, a gain named "Food" reads the planet property "PlanetRawFood".
            return "PlanetRaw" + gainName;
        }
    }

    private static readonly StaticString FoodResourceName = "Food";
    /// <summary>
    /// Shared by every supervisor and cleared on each use, so every access goes through the lock in
    /// CanAffordInstantCosts.
    /// </summary>
    private static readonly InterpreterContext InterpreterContext = new InterpreterContext();

    /// <summary>
    /// Recomputed at the start of each ProcessConstruction and read by ComputeFinalWeight.
    /// </summary>
    private StaticString ignoredResource;
    /// <summary>
    /// Stores the planet indices ordered by contextual wealth decreasing.
    /// </summary>
    private SupervisorPlanet[] planets;

    /// <summary>
    /// Stores the populations indicer ordered by contextual wealth decreasing.
    /// </summary>
    private List<SupervisorPopulation> populations;

    /// <summary>
    /// Stores the planet / population contextual weight.
    /// </summary>
    private float[,] weightMatrix;

    /// <summary>
    /// Stores the end turn service
    /// </summary>
    private Cyrotor.WeakReference<IEndTurnService> endTurnService;

    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepositoryService;

    private Galaxy galaxy;

    private Empire empire;
    private ColonizedStarSystem starSystem;
    private DepartmentOfIndustry departmentOfIndustry;

    /// <summary>
    /// Set when a colonization arrives during turn end. ServerEndTurn consumes it.
    /// </summary>
    private bool needsReprocess;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemSupervisor"/> class.
    /// </summary>
    /// <param name="definition">Definition of the supervisor.</param>
    /// <remarks>Usefull for instatiation using serialization. Don't forget to registere the supervisor for serialization.</remarks>
    public SystemSupervisor(SystemSupervisorDefinition definition)
    {
        if (definition == null)
        {
            throw new ArgumentNullException("definition");
        }

        this.Definition = definition;
    }

    private SystemSupervisor()
    {
    }

    /// <summary>
    /// Gets the definition.
    /// </summary>
    public SystemSupervisorDefinition Definition { get; private set; }

    /// <summary>
    /// Loads the game (or should so).
    /// </summary>
    /// <param name="game"></param>
    /// <param name="starSystem"></param>
    public void LoadGame(Game game, ColonizedStarSystem starSystem)
    {
        this.Bind(starSystem);
    }

    /// <summary>
    /// Binds the automaton to the system.
    /// </summary>
    /// <param name="starSystem">Star system to monitor</param>
    public void Bind(ColonizedStarSystem starSystem)
    {
        if (starSystem == null)
        {
            throw new ArgumentNullException("starSystem");
        }

        // A supervisor binds to one system only. The event subscriptions below would otherwise be
        // doubled.
        Game.Assert(this.starSystem == null, "Supervisor is already bond.");

        this.starSystem = starSystem;
        this.empire = starSystem.Empire;
        this.departmentOfIndustry = starSystem.Empire.GetAgency<DepartmentOfIndustry>();

        global::Cyrotor.Unity.Game.IGameService gameService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
        Game.Assert(gameService != null);
        this.galaxy = ((global::Game)gameService.Game).Galaxy;
        // Unbind removes this handler. Without that call the galaxy keeps the supervisor alive and
        // keeps notifying it.
        this.galaxy.OnPlanetColonization += this.Galaxy_OnPlanetColonization;

        this.endTurnService = global::Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IEndTurnService>();
        Game.Assert(this.endTurnService != null && this.endTurnService.Target != null);
        this.endTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;

        this.colonizedStarSystemRepositoryService = global::Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
        Game.Assert(this.colonizedStarSystemRepositoryService != null && this.colonizedStarSystemRepositoryService.Target != null);
    }

    /// <summary>
    /// Unbinds the automaton from the system.
    /// </summary>
    public void Unbind()
    {
        if (this.galaxy != null)
        {
            this.galaxy.OnPlanetColonization -= this.Galaxy_OnPlanetColonization;
            this.galaxy = null;
        }

        // The end turn service is reached through a weak reference, so unsubscribing is only
        // possible while its target still exists.
        if (this.endTurnService != null && this.endTurnService.Target != null)
        {
            this.endTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
            this.endTurnService = null;
        }

        this.colonizedStarSystemRepositoryService = null;

        this.starSystem = null;
        this.empire = null;
        this.departmentOfIndustry = null;
    }

    /// <summary>
    /// server end turn
    /// </summary>
    public void ServerEndTurn()
    {
        // Process another time the system
        if (this.needsReprocess)
        {
            // The flag is cleared before processing, so the reprocess runs once per deferred
            // colonization batch.
            this.needsReprocess = false;
            this.ProcessPopulationFull();
        }
    }

    /// <summary>
    /// Gets the colonized planet of the system best suited to receive the given population.
    /// </summary>
    /// <param name="population">Population to place.</param>
    /// <returns>The best planet, or null if none is suitable.</returns>
    public ColonizedPlanet GetBestPlanetForPopulation(Population population)
    {
        Game.Assert(this.Definition != null && this.starSystem != null);

        // Returns null rather than a planet when the policy forbids moving populations.
        if (this.Definition == null || this.Definition.Policy.CanMovePopulations == false)
        {
            return null;
        }

        if (this.starSystem is ExploitedStarSystem)
        {
            return null;
        }

        if (this.populations == null)
        {
            this.populations = new List<SupervisorPopulation>();
        }

        // Leftover entries would shift the column index. The single population added next must
        // land in column 0.
        this.populations.Clear();

        // Planets start from their current population here, so the full and threshold checks
        // account for people already living there.
        this.CreatePlanets(true);
        this.CreatePopulation(population);
        // With a single population the matrix has one column, which is why only column 0 is read
        // below.
        this.PreComputeWeightMatrix();

        // prefer planets that will not become overpopulated
        float bestWeight = -1f;
        int bestPlanetIndex = -1;
        for (int i = 0; i < this.planets.Length; i++)
        {
            // First pass: skip planets where one more unit would cause overpopulation.
            if (this.planets[i].IsFull || this.planets[i].IsOverpopulated || this.planets[i].IsAlmostOverpopulated)
            {
                continue;
            }

            if (this.weightMatrix[i, 0] > bestWeight)
            {
                bestWeight = this.weightMatrix[i, 0];
                bestPlanetIndex = i;
            }
        }

        // Fallback pass: accept planets at the threshold, but never full ones. A planet is picked
        // only if its weight exceeds -1.
        if (bestPlanetIndex < 0)
        {
            for (int i = 0; i < this.planets.Length; i++)
            {
                if (this.planets[i].IsFull)
                {
                    continue;
                }

                if (this.weightMatrix[i, 0] > bestWeight)
                {
                    bestWeight = this.weightMatrix[i, 0];
                    bestPlanetIndex = i;
                }
            }
        }

        if (bestPlanetIndex < 0)
        {
            return null;
        }

        ColonizedPlanet colonizedPlanet = this.starSystem.GetColonizedPlanet(this.planets[bestPlanetIndex].PlanetGUID);
        Game.AssertNotNull(colonizedPlanet);

        // Working state is dropped, so the next call rebuilds planets and weights from scratch.
        this.populations.Clear();
        this.planets = null;
        this.weightMatrix = null;
        return colonizedPlanet;
    }

    public SystemSupervisor.Result ProcessConstruction()
    {
        Game.Assert(this.Definition != null && this.starSystem != null);
        // When the policy forbids queueing constructions, the result is Error rather than a
        // dedicated result.
        if (this.Definition == null || this.Definition.Policy.CanQueueConstructions == false)
        {
            return Result.Error;
        }

        // if the whole system is not suserved by AI don't do anything.
        if (this.starSystem.Empire.PlayerControllers.AI == null)
        {
            return Result.NotAIController;
        }

        // if queue is not empty shortcut
        ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(this.starSystem.GUID);
        if (constructionQueue == null)
        {
            Game.LogWarning("System '{0}' has no construction queue. Aborting system supervisor processing.", this.starSystem.Name);
            return Result.Error;
        }

        // Nothing is queued while anything is already in the queue, so at most one supervisor pick
        // is pending at a time.
        if (constructionQueue.Length > 0)
        {
            return Result.QueueNotEmpty;
        }

        // Food is ignored in weights unless the system has a population waiting to be added.
        this.ignoredResource = this.GetResourceToIgnore();
        // If Food is the definition's highest-weighted gain, it is never ignored. Ignoring it
        // would discard the main goal.
        if (this.ignoredResource != null && this.Definition.GetHighestSupervisorGain().Name == this.ignoredResource)
        {
            this.ignoredResource = null;
        }

        IConstructible bestConstructible = null;
        IConstructibleContext bestContext = null;

        // Candidates are compared in this order: system, then each colonized planet, then each
        // colonization. Comparisons are strict, so ties keep the earlier candidate.
        this.TryGetBestConstructible(this.starSystem, ref bestContext, ref bestConstructible);
        for (int i = 0; i < this.starSystem.PlanetsColonized.Count; i++)
        {
            this.TryGetBestConstructible_PlanetaryImprovement(this.starSystem.PlanetsColonized[i], ref bestContext, ref bestConstructible);
        }

        // A new colonization context is built for every planet of the node. Planets that cannot be
        // colonized are filtered inside.
        for (int i = 0; i < this.starSystem.Node.Planets.Count; i++)
        {
            this.TryGetBestConstructible_Colonization(new PlanetColonizationConstructibleContext(this.starSystem.Node.Planets[i], this.starSystem), ref bestContext, ref bestConstructible);
        }

        if (bestConstructible == null || bestContext == null)
        {
            return Result.NoSuitableConstructible;
        }

        this.SendQueueConstructionOrder(bestContext, bestConstructible);

        return Result.OK;
    }

    private void TryGetBestConstructible(IConstructibleContext context, ref IConstructibleContext bestContext, ref IConstructible bestConstructible)
    {
        var availables = this.departmentOfIndustry.GetAvailableConstructibles(context, context.ConstructibleCategories, ConstructionFlags.Prerequisite, ConstructionFlags.Technology);

        // compare current with existing bestConstructible
        float bestWeight = (bestConstructible != null) ? this.ComputeFinalWeight(context, bestConstructible) : -1f;
        foreach (IConstructible available in availables)
        {
            float weight = this.ComputeFinalWeight(context, available);
            if (weight <= 0)
            {
                continue;
            }

            // The current best is re-weighted in this context, because the duration divisor
            // depends on the context. The instant cost check runs only for a candidate that would
            // win, which avoids the interpreter work for losers.
            if (weight > bestWeight)
            {
                // cannot afford instant costs!
                if (!CanAffordInstantCosts(context, available))
                {
                    continue;
                }

                bestWeight = weight;
                bestContext = context;
                bestConstructible = available;
            }
        }
    }

    private void TryGetBestConstructible_PlanetaryImprovement(IConstructibleContext context, ref IConstructibleContext bestContext, ref IConstructible bestConstructible)
    {
        var planet = context as ColonizedPlanet;
        if (planet == null)
        {
            return;
        }

        var availables = this.departmentOfIndustry.GetAvailableConstructibles(context, context.ConstructibleCategories, ConstructionFlags.Prerequisite, ConstructionFlags.Technology);

        // compare current with existing bestConstructible
        float bestWeight = (bestConstructible != null) ? this.ComputeFinalWeight(context, bestConstructible) : -1f;
        // With no improvement yet, any positive weight can win. Otherwise the candidate must beat
        // the first existing improvement.
        float currentImprovementWeight = 0f;
        if (planet.PlanetImprovements.Count > 0)
        {
            currentImprovementWeight = this.ComputeFinalWeight(context, planet.PlanetImprovements[0].PlanetImprovementDefinition);
        }

        foreach (IConstructible available in availables)
        {
            float weight = this.ComputeFinalWeight(context, available);
            if (weight <= 0)
            {
                continue;
            }

            // Both conditions must hold, so a candidate that is no better than the planet's
            // current improvement is never proposed.
            if (weight > bestWeight && weight > currentImprovementWeight)
            {
                bestWeight = weight;
                bestContext = context;
                bestConstructible = available;
            }
        }
    }

    private void TryGetBestConstructible_Colonization(ISerializableConstructibleContext_PlanetColonization context, ref IConstructibleContext bestContext, ref IConstructible bestConstructible)
    {
        Planet planet = context.Planet as Planet;
        Game.AssertNotNull(planet);

        // Planets that are not colonizable for this empire are skipped before any weighting.
        if (!planet.IsColonizable(this.empire, null))
        {
            return;
        }

        IConstructible colonizationConstructible = planet.GetColonizationConstructible(this.empire, null);
        if (colonizationConstructible == null)
        {
            return;
        }

        float bestWeight = (bestConstructible != null) ? this.ComputeFinalWeight(context, bestConstructible) : -1f;
        float weight = this.ComputeFinalWeight(context, colonizationConstructible);
        if (weight <= 0)
        {
            return;
        }

        // Only the weight decides here. No instant cost check runs for colonization.
        if (weight > bestWeight)
        {
            bestContext = context;
            bestConstructible = colonizationConstructible;
        }
    }

    private void SendQueueConstructionOrder(IConstructibleContext context, IConstructible constructible)
    {
        Game.Assert(constructible != null);
        Game.Assert(this.empire != null && this.starSystem.Empire.PlayerControllers.AI != null);

        // The generic order is the default. Colonization contexts replace it below.
        Cyrotor.Unity.Game.Orders.Order order = new OrderQueueConstruction(this.empire.Index, (ulong)context.GUID, (string)constructible.Name);

        ISerializableConstructibleContext_PlanetColonization planetContext = context as ISerializableConstructibleContext_PlanetColonization;
        if (planetContext != null)
        {
            // Colonization orders are addressed to the stock location and also carry the target
            // planet's GUID.
            order = new OrderQueuePlanetColonizationConstruction(this.empire.Index, planetContext.StockLocation.GUID, constructible.Name, planetContext.GUID);
        }

        this.starSystem.Empire.PlayerControllers.AI.PostOrder(order);
    }

    private float ComputeFinalWeight(IConstructibleContext context, IConstructible constructible)
    {
        // Gain weight is divided by the build duration clamped to [1, 100] turns. For example,
        // weight 12 over 4 turns gives 3, 0 turns gives 12, and 250 turns gives 0.12.
        return this.Definition.ComputeGainWeight(constructible, ignoredResource: this.ignoredResource) * (1f / Math.Max(Math.Min(SystemSupervisor.GetConstructionDuration(context, constructible), 100f), 1f));
    }

    private StaticString GetResourceToIgnore()
    {
        // A population waiting to be added means food matters, so nothing is ignored.
        if (this.starSystem.GetPopulationToAddFirst() != null)
        {
            // try gathering foods
            return null;
        }

        return FoodResourceName;
    }

    private static bool CanAffordInstantCosts(IConstructibleContext context, ICostProvider provider)
    {
        // The static context is cleared and refilled on each call. The lock keeps concurrent calls
        // from mixing registrations.
        lock (InterpreterContext)
        {
            InterpreterContext.Clear();
            InterpreterContext.Register(global::Cyrotor.Unity.Framework.InterpreterContext.ContextName, context.SimulationObject);
            InterpreterContext.Register("StockLocation", context.StockLocationSimulationObject);

            for (int i = 0; i < provider.Costs.Length; i++)
            {
                // Only instant and on-completion costs are checked, because per-turn costs do not
                // block queueing.
                if (provider.Costs[i].Instant || provider.Costs[i].InstantOnCompletion)
                {
                    if (!DepartmentOfTheTreasury.CanAffordCost(context, provider, provider.Costs[i], SystemSupervisor.InterpreterContext))
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    private static float GetConstructionDuration(IConstructibleContext context, IConstructible constructible)
    {
        int constructionDuration;
        // A duration of 0 is possible. ComputeFinalWeight clamps it to 1 before dividing.
        DepartmentOfTheTreasury.GetRemainingTurns(context.Empire, context, constructible, out constructionDuration);
        return constructionDuration;
    }

    /// <summary>
    /// Serializes attributes to or from the specified serializer.
    /// </summary>
    /// <param name="serializer">The serializer.</param>
    /// <param name="versionProvider">The version provider.</param>
    /// <remarks>Supervisor assume to be serialized as attribute inside a content specification.</remarks>
    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// Serializes elements to or from the specified serializer.
    /// </summary>
    /// <param name="serializer">The serializer.</param>
    /// <param name="versionProvider">The version provider.</param>
    /// <remarks>Supervisor assume to be serialized as attribute inside a content specification.</remarks>
    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        // The definition is written and read through the SystemSupervisorDefinition database, so
        // loading replaces Definition with the stored element.
        var databaseSerializer = new Cyrotor.Serialization.DatabaseElementSerializer<SystemSupervisorDefinition>(this.Definition, Cyrotor.Unity.Framework.Databases.GetDatabase<SystemSupervisorDefinition>(false));
        databaseSerializer = serializer.SerializeElement("Definition", databaseSerializer);
        this.Definition = databaseSerializer.Element;
    }

    /// <summary>
    /// Processes the star sytem and move population accordingly.
    /// </summary>
    /// <remarks>
    /// This should be run at the beggining of the simulation (or something) and everytime a
    /// population is killed, a planet is colonized or enters in disorder.
    /// </remarks>
    public SystemSupervisor.Result ProcessPopulationFull()
    {
        Game.Assert(this.Definition != null && this.starSystem != null);

        if (this.Definition == null || this.Definition.Policy.CanMovePopulations == false)
        {
            return SystemSupervisor.Result.Error;
        }

        // Exploited systems are never redistributed.
        if (this.starSystem is ExploitedStarSystem)
        {
            return SystemSupervisor.Result.IgnoreExploitedStarSystems;
        }

        // if the whole system is not suserved by AI don't do anything.
        if (this.starSystem.Empire.PlayerControllers.AI == null)
        {
            return SystemSupervisor.Result.NotAIController;
        }

        if (this.populations == null)
        {
            this.populations = new List<SupervisorPopulation>();
        }

        this.populations.Clear();

        this.CreatePlanets();
        // Must run after CreatePlanets, because each population's ContextualWeightSum sums over
        // the planets.
        this.CreatePopulations();
        this.PreComputeWeightMatrix();

        this.DumpPopulation(true, false);

        // The emptiness checks come after the matrix is built, but they must stay before
        // DistributePopulation, whose matching throws on an empty matrix.
        if (this.planets.Length == 0)
        {
            // no planet?
            return Result.NoColonizedPlanets;
        }

        if (this.populations.Count == 0)
        {
            // no populations to move?
            return Result.NoPopulation;
        }

        // Planets start at 0 pending here, so every unit of the system is reassigned from scratch.
        this.DistributePopulation();
        // Works on the pending counts that DistributePopulation leaves behind, so it must run
        // after it.
        this.FixOverPopulation();

        this.DumpPopulation(true, true);

        // The order carries the complete assignment for every planet, not deltas.
        this.SendPopulationFullDistributionOrder();

        // Working state is released, so a later call cannot reuse stale planets or weights.
        this.populations.Clear();
        this.planets = null;
        this.weightMatrix = null;
        return SystemSupervisor.Result.OK;
    }

    /// <summary>
    /// Distribute the population.
    /// </summary>
    private void DistributePopulation()
    {
        // loop over planets decreasing wealth and on each planet loop over population
        // decreasing wealth.
        int guard = 0;
        int planetIndex;
        int populationIndex;
        // Each match fills its planet until it is full or the population runs out. This normally
        // retires a planet or a population on every pass.
        while (this.GetBestMatchInWeightMatrix(out planetIndex, out populationIndex))
        {
            SupervisorPlanet planet = this.planets[planetIndex];
            SupervisorPopulation population = this.populations[populationIndex];

            while (planet.PendingPopulationCount < planet.MaxPopulation && population.Count > 0)
            {
                // A population matched again to the same planet reuses its existing assignment, so
                // each planet holds at most one entry per population.
                AssignedPopulation assignedPopulation = planet.AssignedPopulations.Find(p => p.Index == population.Index);
                if (assignedPopulation == null)
                {
                    assignedPopulation = new AssignedPopulation(population.Index);
                    // The weight is captured at first assignment. FixOverPopulation later sorts by
                    // it.
                    assignedPopulation.ContextualWeight = this.weightMatrix[planetIndex, populationIndex];
                    planet.AssignedPopulations.Add(assignedPopulation);
                }

                assignedPopulation.Count++;
                planet.PendingPopulationCount++;
                population.Count--;
            }

            // The guard stops a match that makes no progress from looping forever, for example
            // when a planet can never take a unit.
            if (guard++ > 9000)
            {
                Game.LogWarning("The supervisor population repartition seems to be in an infinite loop. Aborting...");
                break;
            }
        }
    }

    /// <summary>
    /// Fix populations that will enter overpopulation in near futureentering.
    /// </summary>
    private void FixOverPopulation()
    {
        // Nothing to fix when no planet is over the threshold, and nowhere to move units when
        // every planet is.
        int overpopulatedPlanetCount = this.planets.Count(p => p.IsOverpopulated);
        if (overpopulatedPlanetCount == 0 || overpopulatedPlanetCount == this.planets.Length)
        {
            return;
        }

        List<OverPopulation> floatingPopulationCount = new List<OverPopulation>();

        for (int i = 0; i < this.planets.Length; i++)
        {
            var planet = this.planets[i];
            // Ascending sort puts the lowest-weighted assignments first, so those units are the
            // first pulled off.
            planet.AssignedPopulations.Sort(this.SortOverPopulation);
            // Units above the threshold float free. For example, 9 pending with a threshold of 7
            // releases 2 units.
            int overCount = planet.PendingPopulationCount - planet.MaxPopulationUnderOverpopulation;
            if (overCount <= 0)
            {
                continue;
            }

            for (int j = 0; overCount > 0 && j < planet.AssignedPopulations.Count; j++)
            {
                int maxCount = 0;
                AssignedPopulation assignedPopulation = planet.AssignedPopulations[j];
                // Each unit becomes its own entry, capped by both the remaining excess and the
                // assignment's count.
                for (int k = 0; k < overCount && k < assignedPopulation.Count; k++)
                {
                    floatingPopulationCount.Add(new OverPopulation(assignedPopulation.Index, assignedPopulation));
                    maxCount++;
                }
                overCount -= maxCount;
            }
        }

        for (int i = 0; i < this.planets.Length; i++)
        {
            var planet = this.planets[i];
            // Only planets strictly below the threshold receive units. Filling stops exactly at
            // the threshold.
            if (planet.IsOverpopulated || planet.IsAlmostOverpopulated)
            {
                continue;
            }

            while (!planet.IsOverpopulated && !planet.IsAlmostOverpopulated && floatingPopulationCount.Count > 0)
            {
                float weightMax = -1f;
                // The int.MaxValue starting value lets any real sum win the first tie-break.
                float minContextualWeightSum = int.MaxValue;
                int popIndex = -1;

                var populationIndices = floatingPopulationCount.Select(p => p.Index).Distinct();
                foreach (var index in populationIndices)
                {
                    // The && binds tighter than ||: a higher weight wins, and on an equal weight
                    // the population with the smaller ContextualWeightSum wins.
                    if (this.weightMatrix[i, index] > weightMax || Math.Abs(this.weightMatrix[i, index] - weightMax) < float.Epsilon && this.populations[index].ContextualWeightSum < minContextualWeightSum)
                    {
                        weightMax = this.weightMatrix[i, index];
                        minContextualWeightSum = this.populations[index].ContextualWeightSum;
                        popIndex = index;
                    }
                }

                if(popIndex < 0)
                {
                    break;
                }

                int popToMoveIndex = -1;
                // No break, so the last matching floating entry is the one moved.
                for(int j = 0; j < floatingPopulationCount.Count; j++)
                {
                    if(floatingPopulationCount[j].Index == popIndex)
                    {
                        popToMoveIndex = j;
                    }
                }
                if (popToMoveIndex < 0)
                {
                    break;
                }

                OverPopulation overPopulation = floatingPopulationCount[popToMoveIndex];

                AssignedPopulation assignedPopulation = planet.AssignedPopulations.Find(p => p.Index == overPopulation.Index);
                if (assignedPopulation == null)
                {
                    assignedPopulation = new AssignedPopulation(overPopulation.SourcePopulation.Index);
                    assignedPopulation.ContextualWeight = this.weightMatrix[i, overPopulation.SourcePopulation.Index];
                    planet.AssignedPopulations.Add(assignedPopulation);
                }

                assignedPopulation.Count++;
                planet.PendingPopulationCount++;
                // The unit is taken from the source planet's assignment count.
                overPopulation.SourcePopulation.Count--;
                floatingPopulationCount.RemoveAt(popToMoveIndex);
            }
        }
    }

    /// <summary>
    /// Compares two instances of <see cref="AssignedPopulation"/> by contextual weight.
    /// </summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    /// <returns></returns>
    private int SortOverPopulation(AssignedPopulation left, AssignedPopulation right)
    {
        // Orders by the weight captured at assignment, ascending. Ties fall back to
        // ContextualWeightSum, ascending.
        int result = left.ContextualWeight.CompareTo(right.ContextualWeight);
        if (result != 0)
        {
            return result;
        }

        return this.populations[left.Index].ContextualWeightSum.CompareTo(this.populations[right.Index].ContextualWeightSum);
    }

    /// <summary>
    /// Precomputes the weight planet / population
    /// </summary>
    /// <remarks>
    /// Assumes planets and populations have been successfully created.
    /// </remarks>
    private void PreComputeWeightMatrix()
    {
        // Rows follow the sorted planets array. Columns follow the populations list.
        this.weightMatrix = new float[this.planets.Length, this.populations.Count];

        for (int i = 0; i < this.planets.Length; i++)
        {
            float planetWeight = this.Definition.ComputeGainWeight(this.planets[i]);

            for (int j = 0; j < this.populations.Count; j++)
            {
                // Each cell is the planet's own weight plus the population's weight from gains
                // tagged with the planet type. For example, 5 + 3 gives 8.
                this.weightMatrix[i, j] = planetWeight + this.Definition.ComputeGainWeight(this.populations[j].PopulationDefinition, this.planets[i].PlanetType);
            }
        }
    }

    /// <summary>
    /// Gets the best matching planet population couple.
    /// </summary>
    /// <param name="bestPlanetIndex"></param>
    /// <param name="bestPopulationIndex"></param>
    /// <returns>True if couple exist, false if no couple.(means all planets are full or no more population)</returns>
    /// <remarks>
    /// This method manages the contextual contraint (we have less of this pop, we need to avoid adding another pop...)
    /// </remarks>
    private bool GetBestMatchInWeightMatrix(out int bestPlanetIndex, out int bestPopulationIndex)
    {
        // Callers must return early on no planets or no populations. An empty matrix is treated as
        // misuse.
        if (this.weightMatrix.GetLength(0) == 0 || this.weightMatrix.GetLength(1) == 0)
        {
            throw new InvalidOperationException();
        }

        float weightMax = -1f;
        float minContextualWeightSum = int.MaxValue;
        bestPlanetIndex = -1;
        bestPopulationIndex = -1;
        for (int i = 0; i < this.weightMatrix.GetLength(0); i++)
        {
            // Uses == because pending counts never pass MaxPopulation during distribution.
            if (this.planets[i].PendingPopulationCount == this.planets[i].MaxPopulation)
            {
                continue;
            }

            for (int j = 0; j < this.weightMatrix.GetLength(1); j++)
            {
                if (this.populations[j].Count <= 0)
                {
                    continue;
                }

                // Same tie rule as FixOverPopulation: a population that scores less across all
                // planets is placed first.
                if (this.weightMatrix[i, j] > weightMax || Math.Abs(this.weightMatrix[i, j] - weightMax) < float.Epsilon && this.populations[j].ContextualWeightSum < minContextualWeightSum)
                {
                    weightMax = this.weightMatrix[i, j];
                    minContextualWeightSum = this.populations[j].ContextualWeightSum;
                    bestPlanetIndex = i;
                    bestPopulationIndex = j;
                }
            }
        }

        // Only a non-negative best counts as a match. Negative weights end distribution and leave
        // those units unassigned.
        return weightMax >= 0;
    }

    /// <summary>
    /// Creates planets
    /// </summary>
    private void CreatePlanets(bool setCurrentPopulationAsPendingPopulation = false)
    {
        this.planets = new SupervisorPlanet[this.starSystem.PlanetsColonized.Count];

        for (int i = 0; i < this.starSystem.PlanetsColonized.Count; i++)
        {
            this.planets[i] = new SupervisorPlanet(i, this.Definition, this.starSystem.PlanetsColonized[i]);

            // Only the single-population query starts from current counts. A full redistribution
            // starts every planet at 0.
            if (setCurrentPopulationAsPendingPopulation)
            {
                this.planets[i].PendingPopulationCount = this.starSystem.PlanetsColonized[i].PopulationCount;
            }
        }

        // Descending FinalWeight, so richer planets come first in every scan. Equal weights prefer
        // the lower array position.
        Array.Sort(this.planets, (SupervisorPlanet left, SupervisorPlanet right) => { return right.FinalWeight.CompareTo(left.FinalWeight); });
    }

    /// <summary>
    /// Creates population from a single one.
    /// </summary>
    /// <param name="population"></param>
    private void CreatePopulation(Population population)
    {
        if (population == null)
        {
            throw new ArgumentNullException("population");
        }

        // Sums the population's weight over every planet. For example, per-planet weights of 2, 0
        // and 4 give 6.
        float contextualWeightSum = 0f;
        for (int j = 0; j < this.planets.Length; j++)
        {
            SupervisorPlanet supervisorPlanet = this.planets[j];
            contextualWeightSum += this.Definition.ComputeGainWeight(population.PopulationDefinition, supervisorPlanet.PlanetType);
        }

        // Populations with the same affinity merge into one entry. The merged entry keeps the
        // first entry's sum, and the sum just computed is discarded.
        SupervisorPopulation supervisorPopulation = this.populations.Find(p => p.Affinity == population.Affinity);
        if (supervisorPopulation != null)
        {
            supervisorPopulation.Count += population.Count;
        }
        else
        {
            // The index is taken before Add, so it equals the entry's position in the list.
            supervisorPopulation = new SupervisorPopulation(population, this.populations.Count);
            supervisorPopulation.ContextualWeightSum = contextualWeightSum;
            this.populations.Add(supervisorPopulation);
        }
    }

    /// <summary>
    /// Creates population based on star system population list.
    /// </summary>
    /// <returns></returns>
    /// <remarks>
    /// NOTE: This assume we can collecte all star system population, which is not true regarding transported
    /// population in ship. However we will let as fact as a shortcut because who's going to have a look a how the
    /// AI manage that as an exploit.
    /// </remarks>
    private void CreatePopulations()
    {
        // Populations being carried on ships are not in this collection, so they are not
        // redistributed.
        foreach (KeyValuePair<StaticString, Population> kvp in this.starSystem.PopulationsByAffinity)
        {
            this.CreatePopulation(kvp.Value);
        }
    }

    /// <summary>
    /// Sends the population full distribution
    /// </summary>
    private void SendPopulationFullDistributionOrder()
    {
        Game.AssertNotNull(starSystem.Empire.PlayerControllers.AI);

        var order = new OrderReorganizePopulationsOnSystem(this.empire.Index, this.starSystem.GUID);

        for (int i = 0; i < this.planets.Length; i++)
        {
            for (int j = 0; j < this.planets[i].AssignedPopulations.Count; j++)
            {
                AssignedPopulation assignedPopulation = this.planets[i].AssignedPopulations[j];
                // Assignment indices are list positions, so the populations list must not be
                // reordered between distribution and this order.
                order.AddPopulation(this.populations[assignedPopulation.Index].Affinity, this.planets[i].PlanetGUID, assignedPopulation.Count);
            }
        }

        this.starSystem.Empire.PlayerControllers.AI.PostOrder(order);
    }

    private void DumpPopulation(bool remainingPopulation, bool assignedPopulation)
    {
    }

    private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Construction is checked both when a turn starts and when it finishes.
        if (e.GameClientStateType == typeof(GameClientState_Turn_Main) || e.GameClientStateType == typeof(GameClientState_Turn_Finished))
        {
            this.ProcessConstruction();
        }
    }

    private void Galaxy_OnPlanetColonization(object sender, PlanetColonizationEventArgs e)
    {
        // Colonizations by other empires are ignored.
        if (e.Empire != this.empire)
        {
            return;
        }

        ColonizedStarSystem colonizedStarSystem = null;
        // A colonized planet that resolves to no system of this empire, or to another system, is
        // ignored.
        if (!this.colonizedStarSystemRepositoryService.Target.TryGetValue(this.empire, e.Planet.StarSystemNode.NodePosition, out colonizedStarSystem))
        {
            return;
        }

        if (colonizedStarSystem != this.starSystem)
        {
            return;
        }

        IEndTurnService currentEndTurnService = global::Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        Game.AssertNotNull(currentEndTurnService);
        IEndTurnControl endTurnControl = currentEndTurnService as IEndTurnControl;
        Game.AssertNotNull(endTurnControl);

        // wait for the server end turn when the turn is ending
        if (endTurnControl.LastGameClientState is GameClientState_Turn_End)
        {
            // During turn end the reprocess waits for ServerEndTurn instead of posting orders
            // mid-transition.
            this.needsReprocess = true;
            return;
        }

        this.ProcessPopulationFull();
    }
}
