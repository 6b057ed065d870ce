/*
 * Counts planets that match optional type, gameplay type and size filters, and succeeds when the
 * count reaches a minimum amount. The target is either an empire, where the colonized planets
 * across its colonized star systems are summed, or a single star system node, where all of its
 * planets are counted. Initialize rebinds the inputs to quest variables. Execute resolves the
 * target and the filters, then calls a private helper once for each system. Read errors are logged
 * and don't stop execution; a target that resolves to neither type gives Failure.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;

public class QuestExecutionTreeCondition_HasPlanets : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_EmpireOrSystem")]
    public QuestInputArgument EmpireOrSystem { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetType"), DefaultValue(null)]
    public QuestInputArgument PlanetType { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetSize"), DefaultValue(null)]
    public QuestInputArgument PlanetSize { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetGameplayType"), DefaultValue(null)]
    public QuestInputArgument PlanetGameplayType { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.EmpireOrSystem = serializer.SerializeElement<QuestInputArgument>("EmpireOrSystem", this.EmpireOrSystem);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.PlanetType = serializer.SerializeElement<QuestInputArgument>("PlanetType", this.PlanetType);
        this.PlanetSize = serializer.SerializeElement<QuestInputArgument>("PlanetSize", this.PlanetSize);
        this.PlanetGameplayType = serializer.SerializeElement<QuestInputArgument>("PlanetGameplayType", this.PlanetGameplayType);
    }

    /// <summary>
    /// The three optional filters are rebound only if present, and each fails early if invalid.
    /// EmpireOrSystem and MinimumAmount are always required.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        if (this.PlanetType != null)
        {
            this.PlanetType = new QuestInputArgument(this.PlanetType.VarName, context.RetrieveQuestVariableByName(this.PlanetType.VarName));
            if (!this.PlanetType.IsValid)
            {
                return false;
            }
        }
        if (this.PlanetSize != null)
        {
            this.PlanetSize = new QuestInputArgument(this.PlanetSize.VarName, context.RetrieveQuestVariableByName(this.PlanetSize.VarName));
            if (!this.PlanetSize.IsValid)
            {
                return false;
            }
        }
        if (this.PlanetGameplayType != null)
        {
            this.PlanetGameplayType = new QuestInputArgument(this.PlanetGameplayType.VarName, context.RetrieveQuestVariableByName(this.PlanetGameplayType.VarName));
            if (!this.PlanetGameplayType.IsValid)
            {
                return false;
            }
        }
        this.EmpireOrSystem = new QuestInputArgument(this.EmpireOrSystem.VarName, context.RetrieveQuestVariableByName(this.EmpireOrSystem.VarName));
        this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));

        return (this.EmpireOrSystem.IsValid && this.MinimumAmount.IsValid);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        Empire empire = null;
        StarSystemNode system = null;

        // Because of short-circuit evaluation, the system lookup runs only when the input is not
        // an empire. So at most one of empire and system is set by a successful read.
        if (!this.EmpireOrSystem.TryGetValue<Empire>(out empire) && !this.EmpireOrSystem.TryGetValue<StarSystemNode>(out system))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire or system !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
        }

        int requiredAmount = 0;
        if (!this.MinimumAmount.TryGetValue<int>(out requiredAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
        }

        if (empire != null || system != null)
        {
            Cyrotor.StaticString typeFilter, gameplayTypeFilter, sizeFilter;
            string type;
            string size;
            string gameplayType;

            // An empty filter means that attribute is not checked. A filter that is absent, or
            // that fails to read, stays empty and so matches every planet.
            typeFilter = gameplayTypeFilter = sizeFilter = Cyrotor.StaticString.Empty;

            if (this.PlanetType != null)
            {
                if (!this.PlanetType.TryGetValue<string>(out type))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid planet type !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
                }
                else
                {
                    typeFilter = (Cyrotor.StaticString)type;
                }
            }
            if (this.PlanetGameplayType != null)
            {
                if (!this.PlanetGameplayType.TryGetValue<string>(out gameplayType))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid planet temperature !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
                }
                else
                {
                    gameplayTypeFilter = (Cyrotor.StaticString)gameplayType;
                }
            }
            if (this.PlanetSize != null)
            {
                if (!this.PlanetSize.TryGetValue<string>(out size))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid planet size !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
                }
                else
                {
                    sizeFilter = (Cyrotor.StaticString)size;
                }
            }

            int planetCount = 0;

            // For an empire, only planets with a ColonizedPlanet are counted, by passing
            // colonizedOnly as true for each colonized system's node. A missing interior agency
            // leaves the count at 0.
            if (empire != null)
            {
                var departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
                if (departmentOfTheInterior != null)
                {
                    for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
                    {
                        ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];

                        planetCount += this.GetNumberOfFilteredPlanetsOnSystem(colonizedStarSystem.Node, typeFilter, gameplayTypeFilter, sizeFilter, true);
                    }
                }
            }
            else
            {
                // For a single system, the default colonizedOnly of false counts colonized and
                // uncolonized planets alike.
                planetCount += this.GetNumberOfFilteredPlanetsOnSystem(system, typeFilter, gameplayTypeFilter, sizeFilter);
            }            

            if (planetCount >= requiredAmount)
            {
                return QuestExecutionState.Success;
            }
        }

        return QuestExecutionState.Failure;
    }

    /// <summary>
    /// Returns how many planets of the system pass every filter that is not empty. For example, a
    /// system with planets of sizes A, A and B, filtered by size A with the other filters empty,
    /// returns 2.
    /// </summary>
    private int GetNumberOfFilteredPlanetsOnSystem(StarSystemNode system, Cyrotor.StaticString planetType, Cyrotor.StaticString planetGameplayType, Cyrotor.StaticString planetSize, bool colonizedOnly = false)
    {
        int planetCount = 0;

        for (int i = 0; i < system.Planets.Count; i++)
        {
            Planet planet = system.Planets[i];

            // Drops uncolonized planets only when colonizedOnly is set.
            if (planet.ColonizedPlanet == null && colonizedOnly)
            {
                continue;
            }
            // Each filter is compared with Equals on the planet's matching StaticString property.
            // A non-matching filter skips the planet before it reaches the counter.
            if (!Cyrotor.StaticString.IsNullOrEmpty(planetType) && !planet.Type.Equals(planetType))
            {
                continue;
            }
            if (!Cyrotor.StaticString.IsNullOrEmpty(planetGameplayType) && !planet.GameplayType.Equals(planetGameplayType))
            {
                continue;
            }
            if (!Cyrotor.StaticString.IsNullOrEmpty(planetSize) && !planet.Size.Equals(planetSize))
            {
                continue;
            }
            planetCount++;
        }

        return planetCount;
    }
}
