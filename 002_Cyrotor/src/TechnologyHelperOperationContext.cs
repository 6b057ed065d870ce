/*
 * Gathers the empire-wide facts that helper score operations read. Call Build before reading:
 * BuildSources refills seven lists of empire and star system simulation objects, then BuildValues
 * computes turn counts, averages over colonized systems, resource production flags and a game
 * progress ratio. The lists are private and reused between builds; the constructor wraps each once
 * in a public read-only collection, so the wrappers always show the latest build. One
 * PrerequisiteContext is pointed first at the empire and then at each system while values are
 * computed.
 */
#region
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Xml.Serialization;
#endregion

public class TechnologyHelperOperationContext
{
    List<SimulationObject> empireSources = new List<SimulationObject>();
    List<SimulationObject> knownEmpiresSources = new List<SimulationObject>();
    List<SimulationObject> allEmpiresSources = new List<SimulationObject>();
    List<SimulationObject> visibleSystemsSources = new List<SimulationObject>();
    List<SimulationObject> neutralSystemsSources = new List<SimulationObject>();
    List<SimulationObject> ownedSystemsSources = new List<SimulationObject>();
    List<SimulationObject> allSystemsSources = new List<SimulationObject>();
    /// <summary>
    /// Reused for every turn estimate; its simulation object and registered names are reset before
    /// each new target.
    /// </summary>
    PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

    /// <summary>
    /// AsReadOnly returns views, not copies, so the Clear and Add calls in BuildSources show
    /// through these properties.
    /// </summary>
    public TechnologyHelperOperationContext()
    {
        this.EmpireSources = this.empireSources.AsReadOnly();
        this.KnownEmpiresSources = this.knownEmpiresSources.AsReadOnly();
        this.AllEmpiresSources = this.allEmpiresSources.AsReadOnly();
        this.VisibleSystemsSources = this.visibleSystemsSources.AsReadOnly();
        this.NeutralSystemsSources = this.neutralSystemsSources.AsReadOnly();
        this.OwnedSystemsSources = this.ownedSystemsSources.AsReadOnly();
        this.AllSystemsSources = this.allSystemsSources.AsReadOnly();
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<SimulationObject> EmpireSources { get; private set; }
    public System.Collections.ObjectModel.ReadOnlyCollection<SimulationObject> KnownEmpiresSources { get; private set; }
    public System.Collections.ObjectModel.ReadOnlyCollection<SimulationObject> AllEmpiresSources { get; private set; }
    public System.Collections.ObjectModel.ReadOnlyCollection<SimulationObject> VisibleSystemsSources { get; private set; }
    public System.Collections.ObjectModel.ReadOnlyCollection<SimulationObject> NeutralSystemsSources { get; private set; }
    public System.Collections.ObjectModel.ReadOnlyCollection<SimulationObject> OwnedSystemsSources { get; private set; }
    public System.Collections.ObjectModel.ReadOnlyCollection<SimulationObject> AllSystemsSources { get; private set; }
    public float HighestTechnologyTurns { get; private set; }
    public float AveragePopulationTurns { get; private set; }
    public float AverageImprovementsTurns { get; private set; }
    public bool[] EmpireProducesStrategic { get; private set; }
    public bool[] EmpireProducesLuxury { get; private set; }
    public float AverageSystemHappiness { get; private set; }
    public float AverageSystemFullness { get; private set; }
    public float ProportionalTurns { get; private set; }
    public float AverageAvailableStarSystemImprovementCount { get; private set; }

    /// <summary>
    /// Refreshes both groups in one call; any value not recomputed keeps its result from an earlier
    /// build.
    /// </summary>
    public void Build(Empire empire)
    {
        this.BuildSources(empire);
        this.BuildValues(empire);
    }

    void BuildSources(Empire empire)
    {
        Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        
        DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        this.empireSources.Clear();
        this.empireSources.Add(empire);

        this.knownEmpiresSources.Clear();
        this.allEmpiresSources.Clear();
        // All empires holds every major and minor empire, this one included. Known empires also
        // leaves out this empire and any it has not met. Other empire kinds are skipped entirely.
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire remoteEmpire = game.Empires[i];
            if (!(remoteEmpire is MajorEmpire) && !(remoteEmpire is MinorEmpire))
            { continue; }

            this.allEmpiresSources.Add(remoteEmpire);
            if (remoteEmpire == empire || !departmentOfForeignAffairs.IsEmpireKnown(remoteEmpire))
            { continue; }

            this.knownEmpiresSources.Add(remoteEmpire);
        }

        this.visibleSystemsSources.Clear();
        foreach (StarSystemNode node in game.Galaxy.StarSystemNodes)
        {
            // A system counts as visible only once its exploration state for this empire has
            // reached Visited.
            if (node.Exploration[empire] < EntityExploration.State.Visited)
            { continue; }

            this.visibleSystemsSources.Add(node.SimulationObject);
        }

        this.neutralSystemsSources.Clear();
        foreach (StarSystemNode node in game.Galaxy.StarSystemNodes)
        {
            // Neutral systems are nodes not invisible to this empire for which the colony
            // repository finds no colony at the node position.
            if (node.Visibility.IsInvisible(empire))
            { continue; }

            ColonizedStarSystem colonizedStarSystem;
            if (!colonizedStarSystemRepositoryService.TryGetColony(node.NodePosition, out colonizedStarSystem))
            {
                this.neutralSystemsSources.Add(node.SimulationObject);
            }
        }
        
        this.ownedSystemsSources.Clear();
        // Owned systems are the nodes of this empire's colonized systems, added without any
        // visibility check.
        for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
            this.ownedSystemsSources.Add(colonizedStarSystem.Node.SimulationObject);
        }

        this.allSystemsSources.Clear();
        // All systems are every node not invisible to this empire, whether colonized or not.
        foreach (StarSystemNode node in game.Galaxy.StarSystemNodes)
        {
            if (node.Visibility.IsInvisible(empire))
            { continue; }

            this.allSystemsSources.Add(node.SimulationObject);
        }
    }

    void BuildValues(Empire empire)
    {
        DepartmentOfScience departmentOfScience = empire.GetAgency <DepartmentOfScience>();
        Game.AssertNotNull(departmentOfScience);

        // Registers the empire as the context object and under StockLocation before technology
        // turns are estimated.
        this.prerequisiteContext.SimulationObject = empire.SimulationObject;
        this.prerequisiteContext.InterpreterContext.Clear();
        this.prerequisiteContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
        this.prerequisiteContext.Register("StockLocation", empire.SimulationObject);
        // Highest remaining turns among technologies still open, so Disabled, NotAvailable and
        // Researched ones are skipped; the value stays 0 when none remain.
        this.HighestTechnologyTurns = 0.0f;
        for (int i = 0; i < departmentOfScience.Technologies.Count; i++)
        {
            TechnologyDefinition technologyDefinition = departmentOfScience.Technologies[i];
            ScienceConstructibleElement.State state = departmentOfScience.GetTechnologyState(technologyDefinition);
            if (state == ScienceConstructibleElement.State.Disabled
                || state == ScienceConstructibleElement.State.NotAvailable
                || state == ScienceConstructibleElement.State.Researched)
            {
                continue;
            }

            int turns = departmentOfScience.GetTechnologyRemainingTurn(technologyDefinition, this.prerequisiteContext);
            if (turns > this.HighestTechnologyTurns)
            {
                this.HighestTechnologyTurns = turns;
            }
        }

        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        DepartmentOfIndustry departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
        Game.AssertNotNull(departmentOfIndustry);
        int systemCount = departmentOfTheInterior.ColonizedStarSystems.Count;
        // With no colonized systems the averages are not touched and keep their last values, which
        // are 0 before the first build.
        if (systemCount > 0)
        {
            float availableImprovementCount = 0.0f;
            float totalImprovementTurns = 0.0f;
            float totalHappiness = 0.0f;
            float totalFullness = 0.0f;
            float totalPopulationTurns = 0.0f;
            for (int i = 0; i < systemCount; i++)
            {
                ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];

                // Points the shared context at this system so the construction turn estimates
                // below are made for it.
                this.prerequisiteContext.SimulationObject = colonizedStarSystem.SimulationObject;
                this.prerequisiteContext.InterpreterContext.Clear();
                this.prerequisiteContext.Register(InterpreterContext.ContextName, colonizedStarSystem.SimulationObject);
                this.prerequisiteContext.Register("StockLocation", colonizedStarSystem.SimulationObject);

                IConstructible[] availableConstructibles = new List<IConstructible>(departmentOfIndustry.GetConstructibles(colonizedStarSystem, ((IConstructibleContext)colonizedStarSystem).ConstructibleCategories, ConstructionFlags.EnqueuePrerequisites)).ToArray();
                for (int j = 0; j < availableConstructibles.Length; j++)
                {
                    IConstructible availableConstructible = availableConstructibles[j];
                    // Hidden constructibles, those with no turn estimate, and those estimated at
                    // int.MaxValue turns are not counted.
                    if (availableConstructible.Hidden)
                    {
                        continue;
                    }

                    int constructionTurns;
                    if (!DepartmentOfTheTreasury.GetRemainingTurns(empire, colonizedStarSystem, availableConstructible, availableConstructible, availableConstructible, this.prerequisiteContext, out constructionTurns, ConstructionFlags.EnqueuePrerequisites))
                    {
                        continue;
                    }

                    if (constructionTurns == int.MaxValue)
                    {
                        continue;
                    }

                    // Happiness and fullness are added once per counted constructible, not once
                    // per system, so systems with more options weigh more. Example: system A has 3
                    // counted constructibles and happiness 10, and system B has 1 with happiness
                    // 4. The total is 34, and over 2 systems AverageSystemHappiness is 17.
                    availableImprovementCount++;
                    totalImprovementTurns += constructionTurns;
                    totalHappiness += colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Happiness);
                    // A system with no population cap adds no fullness but still counts in the
                    // divisor.
                    if (colonizedStarSystem.MaximumPopulationCount > 0)
                    {
                        totalFullness += (colonizedStarSystem.PopulationCount / ((float)colonizedStarSystem.MaximumPopulationCount));
                    }
                }

                // Population turns are summed once per system, whatever its constructibles.
                int populationTurns = colonizedStarSystem.GetTurnsBeforePopulationChange();
                totalPopulationTurns += populationTurns;
            }

            // Every average divides by the number of colonized systems, not by the number of
            // counted constructibles.
            this.AverageAvailableStarSystemImprovementCount = availableImprovementCount / systemCount;
            this.AverageImprovementsTurns = totalImprovementTurns / systemCount;
            this.AverageSystemHappiness = totalHappiness / systemCount;
            this.AverageSystemFullness = totalFullness / systemCount;
            this.AveragePopulationTurns = totalPopulationTurns / systemCount;
        }

        // Index i holds whether NetStrategic(i+1) is above zero, so index 0 reads NetStrategic1.
        this.EmpireProducesStrategic = new bool[6];
        for (int i = 0; i < 6; i++)
        {
            string propertyName = string.Format("NetStrategic{0}", i + 1);
            this.EmpireProducesStrategic[i] = empire.GetPropertyValue(propertyName) > 0.0f;
        }

        // Same layout for 24 luxury properties, NetLuxury1 to NetLuxury24.
        this.EmpireProducesLuxury = new bool[24];
        for (int i = 0; i < 24; i++)
        {
            string propertyName = string.Format("NetLuxury{0}", i + 1);
            this.EmpireProducesLuxury[i] = empire.GetPropertyValue(propertyName) > 0.0f;
        }

        float turn = empire.GetPropertyValue(SimulationProperties.Empire.Lifetime);
        float lastTurn = empire.GetPropertyValue(SimulationProperties.Empire.LastTurn);
        // A last turn of zero or less is treated as 1, so the ratio never divides by zero.
        // Example: Lifetime 50 and LastTurn 200 give 0.25.
        if (lastTurn <= 0.0f)
        {
            lastTurn = 1.0f;
        }

        this.ProportionalTurns = turn / lastTurn;
    }
}
