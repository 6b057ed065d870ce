/*
 * Succeeds when at least one of the given fleets has an assigned hero that passes every configured
 * filter. The filters cover GUID, hero object, definition name, class, affinity, politics and
 * minimum level. Fleets come from a fleet list, or, when that input is absent, from fleet GUIDs
 * resolved through the game entity repository. Initialize must bind the optional inputs before
 * Execute reads them, and an input left null simply disables its filter. SerializeElements stores
 * the inputs, adding the fleet GUIDs only from serialization version 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Version 1 introduced InputFleetGUIDs to the serialized elements, which is what the version check
/// in SerializeElements tests against.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeCondition_FleetHasHero : QuestExecutionTreeCondition
{
    public QuestExecutionTreeCondition_FleetHasHero()
    {
    }

    /// <summary>
    /// Takes priority over InputFleetGUIDs in Execute when both are set.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleets")]
    [DefaultValue(null)]
    public QuestInputArgument InputFleets { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUIDs")]
    [DefaultValue(null)]
    public QuestInputArgument InputFleetGUIDs { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroGUID")]
    [DefaultValue(null)]
    public QuestInputArgument InputHeroGUID { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Hero")]
    [DefaultValue(null)]
    public QuestInputArgument InputHero { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroDefinitionName")]
    [DefaultValue(null)]
    public QuestInputArgument InputHeroDefinitionName { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroAffinity")]
    [DefaultValue(null)]
    public QuestInputArgument InputHeroAffinity { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroClass")]
    [DefaultValue(null)]
    public QuestInputArgument InputHeroClass { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroPolitics")]
    [DefaultValue(null)]
    public QuestInputArgument InputHeroPolitics { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroMinLevel")]
    [DefaultValue(null)]
    public QuestInputArgument InputHeroMinLevel { get; set; }

    /// <summary>
    /// Every input is optional. Each present one is rebound to its quest variable, and the first
    /// that fails to bind aborts with false. With no inputs present, initialization still succeeds,
    /// but Execute then has no fleets and fails.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.InputFleets != null)
        {
            this.InputFleets = new QuestInputArgument(this.InputFleets.VarName, context.RetrieveQuestVariableByName(this.InputFleets.VarName));
            if (!this.InputFleets.IsValid)
            {
                return false;
            }
        }
        if (this.InputFleetGUIDs != null)
        {
            this.InputFleetGUIDs = new QuestInputArgument(this.InputFleetGUIDs.VarName, context.RetrieveQuestVariableByName(this.InputFleetGUIDs.VarName));
            if (!this.InputFleetGUIDs.IsValid)
            {
                return false;
            }
        }
        if (this.InputHeroGUID != null)
        {
            this.InputHeroGUID = new QuestInputArgument(this.InputHeroGUID.VarName, context.RetrieveQuestVariableByName(this.InputHeroGUID.VarName));
            if (!this.InputHeroGUID.IsValid)
            {
                return false;
            }
        }
        if (this.InputHero != null)
        {
            this.InputHero = new QuestInputArgument(this.InputHero.VarName, context.RetrieveQuestVariableByName(this.InputHero.VarName));
            if (!this.InputHero.IsValid)
            {
                return false;
            }
        }
        if (this.InputHeroDefinitionName != null)
        {
            this.InputHeroDefinitionName = new QuestInputArgument(this.InputHeroDefinitionName.VarName, context.RetrieveQuestVariableByName(this.InputHeroDefinitionName.VarName));
            if (!this.InputHeroDefinitionName.IsValid)
            {
                return false;
            }
        }
        if (this.InputHeroClass != null)
        {
            this.InputHeroClass = new QuestInputArgument(this.InputHeroClass.VarName, context.RetrieveQuestVariableByName(this.InputHeroClass.VarName));
            if (!this.InputHeroClass.IsValid)
            {
                return false;
            }
        }
        if (this.InputHeroAffinity != null)
        {
            this.InputHeroAffinity = new QuestInputArgument(this.InputHeroAffinity.VarName, context.RetrieveQuestVariableByName(this.InputHeroAffinity.VarName));
            if (!this.InputHeroAffinity.IsValid)
            {
                return false;
            }
        }
        if (this.InputHeroPolitics != null)
        {
            this.InputHeroPolitics = new QuestInputArgument(this.InputHeroPolitics.VarName, context.RetrieveQuestVariableByName(this.InputHeroPolitics.VarName));
            if (!this.InputHeroPolitics.IsValid)
            {
                return false;
            }
        }
        if (this.InputHeroMinLevel != null)
        {
            this.InputHeroMinLevel = new QuestInputArgument(this.InputHeroMinLevel.VarName, context.RetrieveQuestVariableByName(this.InputHeroMinLevel.VarName));
            if (!this.InputHeroMinLevel.IsValid)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Each result is assigned back, so one method both writes and reads. The fleet list is stored
    /// under the element name InputFleet, without the trailing s.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.InputFleets = serializer.SerializeElement<QuestInputArgument>("InputFleet", this.InputFleets);
        this.InputHeroGUID = serializer.SerializeElement<QuestInputArgument>("InputHeroGUID", this.InputHeroGUID);
        this.InputHero = serializer.SerializeElement<QuestInputArgument>("InputHero", this.InputHero);
        this.InputHeroDefinitionName = serializer.SerializeElement<QuestInputArgument>("InputHeroDefinitionName", this.InputHeroDefinitionName);
        this.InputHeroAffinity = serializer.SerializeElement<QuestInputArgument>("InputHeroAffinity", this.InputHeroAffinity);
        this.InputHeroClass = serializer.SerializeElement<QuestInputArgument>("InputHeroClass", this.InputHeroClass);
        this.InputHeroPolitics = serializer.SerializeElement<QuestInputArgument>("InputHeroPolitics", this.InputHeroPolitics);
        this.InputHeroMinLevel = serializer.SerializeElement<QuestInputArgument>("InputHeroMinLevel", this.InputHeroMinLevel);
        // InputFleetGUIDs is read or written only when the version is at least 1. Data from
        // version 0 is handled without that element, and the property then keeps its current
        // value.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            this.InputFleetGUIDs = serializer.SerializeElement<QuestInputArgument>("InputFleetGUID", this.InputFleetGUIDs);
        }
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        // These defaults mean no filter. A GUID of 0, empty strings, a null hero and level 0 all
        // let any assigned hero through the matching loop.
        List<Fleet> fleets = new List<Fleet>();
        ulong heroGUID = 0uL;
        string heroDefinitionName = string.Empty;
        Hero hero = null;
        int heroMinLevel = 0;
        string heroPolitics = string.Empty;
        string heroAffinity = string.Empty;
        string heroClass = string.Empty;
        // InputFleets wins over InputFleetGUIDs, and the GUID list is consulted only when
        // InputFleets is null. With neither input, fleets stays empty and the result is Failure.
        if (this.InputFleets != null)
        {
            IEnumerable<Fleet> inputFleetValues = null;
            if (!this.InputFleets.TryGetEnumerableValue<Fleet>(out inputFleetValues))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Fleets !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
            fleets.AddRange(inputFleetValues);
        }
        else if (this.InputFleetGUIDs != null)
        {
            IEnumerable<ulong> fleetsByGUID = null;
            if (!this.InputFleetGUIDs.TryGetEnumerableValue<ulong>(out fleetsByGUID))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_FleetGUIDs !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
            // The repository service is fetched only on the GUID path, since the fleet list path
            // already holds the entities.
            IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepositoryService);
            // A GUID that is absent from the repository, or that names a non-fleet entity, fails
            // the whole node, even when other GUIDs resolve. For example, two valid GUIDs followed
            // by an unknown one give Failure with no hero check.
            foreach (ulong guid in fleetsByGUID)
            {
                IGameEntity gameEntity;
                if (!gameEntityRepositoryService.TryGetValue((GameEntityGUID)guid, out gameEntity))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node failed to retrieve the fleet. GUID {2} is not in the repository.", new object[]
                    {
                        context.QuestDefinition.Name,
                        base.GetType().ToString(),
                        guid
                    });
                    return QuestExecutionState.Failure;
                }
                Fleet fleet = gameEntity as Fleet;
                if (fleet == null)
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node failed to retrieve the fleet. GUID {2} is not a fleet.", new object[]
                    {
                        context.QuestDefinition.Name,
                        base.GetType().ToString(),
                        guid
                    });
                    return QuestExecutionState.Failure;
                }
                fleets.Add(fleet);
            }
        }
        // The && short-circuit runs TryGetValue only for a present argument, which leaves heroGUID
        // at 0 otherwise. Each of the following blocks reads its input the same way and fails the
        // node on a value that cannot be read.
        if (this.InputHeroGUID != null && !this.InputHeroGUID.TryGetValue<ulong>(out heroGUID))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero GUID!", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        // The definition name is copied into heroDefinitionName only after a successful read. An
        // empty string read from the variable disables the filter just like an absent input.
        if (this.InputHeroDefinitionName != null)
        {
            string value;
            if (!this.InputHeroDefinitionName.TryGetValue<string>(out value))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero definition name!", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
            heroDefinitionName = value;
        }
        if (this.InputHero != null && !this.InputHero.TryGetValue<Hero>(out hero))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero!", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        if (this.InputHeroClass != null)
        {
            string value;
            if (!this.InputHeroClass.TryGetValue<string>(out value))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero class!", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
            heroClass = value;
        }
        if (this.InputHeroAffinity != null)
        {
            string value;
            if (!this.InputHeroAffinity.TryGetValue<string>(out value))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero affinity!", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
            heroAffinity = value;
        }
        if (this.InputHeroPolitics != null)
        {
            string value;
            if (!this.InputHeroPolitics.TryGetValue<string>(out value))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero politics!", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
            heroPolitics = value;
        }
        // A missing level input leaves heroMinLevel at 0, which lets any hero level pass.
        if (this.InputHeroMinLevel != null && !this.InputHeroMinLevel.TryGetValue<int>(out heroMinLevel))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero level!", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        bool found = false;
        // Fleets without an assigned hero are skipped. The first hero that survives every continue
        // sets found and stops the search, so fleet order affects only how soon the loop ends.
        for (int i = 0; i < fleets.Count; i++)
        {
            Fleet currentFleet = fleets[i];
            Hero assignedHero = currentFleet.AssignedHero;
            if (assignedHero != null)
            {
                // A GUID input of 0 cannot be told apart from no input and disables this filter.
                if (heroGUID > 0uL)
                {
                    if (!assignedHero.GUID.Equals(heroGUID))
                    {
                        continue;
                    }
                }
                // The definition name is cast to string, then compared ordinally and
                // case-sensitively. Name, class, affinity and politics each apply only when their
                // string is non-empty.
                if (!string.IsNullOrEmpty(heroDefinitionName) && !heroDefinitionName.Equals((string)assignedHero.Definition.Name))
                {
                    continue;
                }
                // Matches only when the hero read from InputHero is the fleet's assigned hero
                // under the != comparison.
                if (hero != null && hero != assignedHero)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(heroClass) && !heroClass.Equals(assignedHero.Definition.Class))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(heroAffinity) && !heroAffinity.Equals(assignedHero.Definition.HeroAffinity))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(heroPolitics) && !heroPolitics.Equals((string)assignedHero.Definition.Politics))
                {
                    continue;
                }
                // The level bound is inclusive. With a minimum of 5, a level 5 hero passes and a
                // level 4 hero is skipped.
                if (heroMinLevel > assignedHero.Level)
                {
                    continue;
                }
                found = true;
                break;
            }
        }
        if (found)
        {
            return QuestExecutionState.Success;
        }
        return QuestExecutionState.Failure;
    }
}
