/*
 * Filters and sorters for quest queries, quest-effect bookkeeping, tests for quest variable
 * serialization and comparison, per-type serialization callbacks, and a few supporting properties.
 * Most filters and sorters follow one path. They read a name from the filter object, look up the
 * QuestVariable with GetQuestVariableByName, pull out a typed value with TryGetValue, and pass the
 * final decision to the filter or sorter object. Active quest effects live in the questEffects
 * dictionary keyed by GUID, are also registered with the game entity repository, and every add or
 * remove ends by raising QuestEffectsChanged through NotifyEffectsChange. The Serialize* callbacks
 * share one signature and serve both reading and writing; SerializeEnumerable recurses through
 * SerializeVariable for each element.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Interop;
using Cyrotor.Path;
using Cyrotor.Query;
using Cyrotor.Serialization;
using Cyrotor.Test;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
    #region Filtering

    /// <summary>
    /// Used in Filtering functions
    /// </summary>
    /// <param name="pathPrerequisite">Prerequisite</param>
    /// <param name="simulationObjectWrapper">SimulationObjectWrapper to test prerequisite on</param>
    /// <returns>true if the prerequisite is met, false otherwise</returns>
    private bool FilterSimulationObjectWrapperByPathPrerequisite(PathPrerequisite pathPrerequisite, SimulationObjectWrapper simulationObjectWrapper)
    {
        // A wrapper with no SimulationObject counts as failing the prerequisite, so Check is never
        // given a null object; otherwise the path prerequisite is evaluated directly on the
        // wrapped object.
        if (simulationObjectWrapper.SimulationObject == null)
        {
            return false;
        }

        return pathPrerequisite.Check(simulationObjectWrapper.SimulationObject);
    }

    /// <summary>
    /// Used in Filtering functions
    /// </summary>
    /// <param name="pathPrerequisite">Prerequisite</param>
    /// <param name="simulationObjectProvider">ISimulationObjectProvider to test prerequisite on</param>
    /// <returns>true if the prerequisite is met, false otherwise</returns>
    private bool FilterSimulationObjectProviderByPathPrerequisite(PathPrerequisite pathPrerequisite, ISimulationObjectProvider simulationObjectProvider)
    {
        // Same rule as the wrapper variant: a provider without a SimulationObject fails, otherwise
        // its object is checked against the path prerequisite.
        if (simulationObjectProvider.SimulationObject == null)
        {
            return false;
        }

        return pathPrerequisite.Check(simulationObjectProvider.SimulationObject);
    }

    /// <summary>
    /// Used in Filtering functions
    /// </summary>
    /// <param name="interpreterPrerequisite">Prerequisite</param>
    /// <param name="simulationObject">SimulationObject to test prerequisite on</param>
    /// <returns>true if the prerequisite is met, false otherwise</returns>
    private bool FilterSimulationObjectByInterpreterPrerequisite(InterpreterPrerequisite interpreterPrerequisite, SimulationObject simulationObject)
    {
        // The context is built around the object, and the same object is also registered under
        // InterpreterContext.ContextName, so the interpreter prerequisite can resolve it by that
        // name while Check evaluates.
        PrerequisiteContext context = new PrerequisiteContext(simulationObject);
        context.Register(InterpreterContext.ContextName, simulationObject);

        return interpreterPrerequisite.Check(context);
    }

    /// <summary>
    /// Used in Filtering functions
    /// </summary>
    /// <param name="interpreterPrerequisite">Prerequisite</param>
    /// <param name="simulationObjectWrapper">SimulationObjectWrapper to test prerequisite on</param>
    /// <returns>true if the prerequisite is met, false otherwise</returns>
    private bool FilterSimulationObjectWrapperByInterpreterPrerequisite(InterpreterPrerequisite interpreterPrerequisite, SimulationObjectWrapper simulationObjectWrapper)
    {
        // A null SimulationObject fails before any context is built; otherwise the context is set
        // up exactly as in FilterSimulationObjectByInterpreterPrerequisite.
        if (simulationObjectWrapper.SimulationObject == null)
        {
            return false;
        }

        PrerequisiteContext context = new PrerequisiteContext(simulationObjectWrapper.SimulationObject);
        context.Register(InterpreterContext.ContextName, simulationObjectWrapper.SimulationObject);

        return interpreterPrerequisite.Check(context);
    }

    /// <summary>
    /// Used in Filtering functions
    /// </summary>
    /// <param name="interpreterPrerequisite">Prerequisite</param>
    /// <param name="simulationObjectProvider">ISimulationObjectProvider to test prerequisite on</param>
    /// <returns>true if the prerequisite is met, false otherwise</returns>
    private bool FilterSimulationObjectProviderByInterpreterPrerequisite(InterpreterPrerequisite interpreterPrerequisite, ISimulationObjectProvider simulationObjectProvider)
    {
        // Provider counterpart of the wrapper variant: a null SimulationObject fails, otherwise it
        // is wrapped in a context and registered under the interpreter context name.
        if (simulationObjectProvider.SimulationObject == null)
        {
            return false;
        }

        PrerequisiteContext context = new PrerequisiteContext(simulationObjectProvider.SimulationObject);
        context.Register(InterpreterContext.ContextName, simulationObjectProvider.SimulationObject);

        return interpreterPrerequisite.Check(context);
    }

    /// <summary>
    /// Used in Filtering functions.
    /// </summary>
    /// <param name="filter">Filter operator</param>
    /// <param name="system">StarSystemNode</param>
    /// <returns>true if the filter operation is met with the provided system instance</returns>
    private bool FilterSystemByStatus(QuestFilterSystemByStatus filter, StarSystemNode system)
    {
        // The result starts true and each active criterion is ANDed in, so unset criteria never
        // narrow the match and a filter with none set passes every system. Example: with only
        // StarSystemState set, the result equals CheckStarSystemState.
        bool result = true;
        // The owner criterion applies only when the name is set, the variable exists and it holds
        // a non-null Empire; a miss at any step skips the criterion silently instead of failing
        // the system.
        if (!string.IsNullOrEmpty(filter.OwnerVarName))
        {
            QuestVariable ownerVar = this.GetQuestVariableByName(filter.OwnerVarName);
            if (ownerVar != null)
            {
                Empire owner;
                ownerVar.TryGetValue<Empire>(out owner);

                if (owner != null)
                {
                    result &= filter.CheckOwnerEmpire(system, owner);
                }
            }
        }

        // Inverse of the owner check: it passes only systems for which CheckOwnerEmpire reports
        // false for that empire. The same skip rules apply when the name, the variable or the
        // empire is missing.
        if (!string.IsNullOrEmpty(filter.NonOwnerVarName))
        {
            QuestVariable ownerVar = this.GetQuestVariableByName(filter.NonOwnerVarName);
            if (ownerVar != null)
            {
                Empire owner;
                ownerVar.TryGetValue<Empire>(out owner);

                if (owner != null)
                {
                    result &= !(filter.CheckOwnerEmpire(system, owner));
                }
            }
        }

        // StarSystemState.None and ColonizationState.None turn their criterion off; any other
        // value is checked against the system.
        if (filter.StarSystemState != StarSystemState.None)
        {
            result &= filter.CheckStarSystemState(system, filter.StarSystemState);
        }

        if (filter.SystemColonizationState != QuestFilterSystemByStatus.ColonizationState.None)
        {
            result &= filter.CheckColonizationState(system, filter.SystemColonizationState);
        }

        return result;
    }

    /// <summary>
    /// Used in Filtering functions.
    /// </summary>
    /// <param name="filter">Filter operator</param>
    /// <param name="system">StarSystemNode</param>
    /// <returns>true if the filter operation is met with the provided system instance</returns>
    private bool FilterSystemByCuriosity(QuestFilterSystemByCuriosity filter, StarSystemNode system)
    {
        // The threshold defaults to 1 when no count variable is named or found, so Min with no
        // count variable means "at least one matching curiosity". Empire stays null unless a
        // variable supplies one.
        int curiositiesCount = 0;
        int variableCount = 1;
        Empire empire = null;

        //Evaluating dynamic count value
        if (!string.IsNullOrEmpty(filter.CountVarName))
        {
            QuestVariable countVariable = this.GetQuestVariableByName(filter.CountVarName);
            if (countVariable != null)
            {
                int count;
                // If the variable holds no int, an error is logged and the default threshold of 1
                // is kept.
                if (countVariable.TryGetValue<int>(out count))
                {
                    variableCount = count;
                }
                else
                {
                    Quest.LogError("[Quests] A FilterSystemByCuriosity has an invalid CountVarName!");
                }
            }
        }

        //Evaluating dynamic empire value
        if (!string.IsNullOrEmpty(filter.EmpireVarName))
        {
            QuestVariable empireVariable = this.GetQuestVariableByName(filter.EmpireVarName);
            if (empireVariable != null)
            {
                // If the variable holds no Empire, empire is left null after the error; the
                // per-curiosity checks below handle that case.
                if (empireVariable.TryGetValue<Empire>(out empire) == false)
                {
                    Quest.LogError("[Quests] A FilterSystemByCuriosity has an invalid EmpireVarName!");
                }
            }
        }

        //Evaluation of curiosities count that match the filter parameters
        for (int ip = 0; ip < system.Planets.Count; ip++)
        {
            Planet planet = system.Planets[ip];
            for (int ic = 0; ic < planet.Curiosities.Count; ic++)
            {
                Curiosity curiosity = planet.Curiosities[ic];

                //filter curiosity operation (can be searched, can be uncovered ...)
                bool curiositySearchFailed = false;
                switch (filter.FilteringOperation)
                {
                    case QuestFilterSystemByCuriosity.CuriosityFilteringOperation.CanBeSearched:
                        // Without an empire the error is logged once for each curiosity, and the
                        // curiosity is not excluded, so the search or visibility test is
                        // effectively skipped.
                        if (empire != null)
                        {
                            curiositySearchFailed = curiosity.CanBeSearched(empire) == false;
                        }
                        else
                        {
                            Quest.LogError("[Quests] A FilterSystemByCuriosity has a filtering operation defined but an invalid EmpireVarName!");
                        }
                            break;
                    case QuestFilterSystemByCuriosity.CuriosityFilteringOperation.CanBeSeen:
                        if (empire != null)
                        {
                            curiositySearchFailed = curiosity.CanBeSeen(empire) == false;
                        }
                        else
                        {
                            Quest.LogError("[Quests] A FilterSystemByCuriosity has a filtering operation defined but an invalid EmpireVarName!");
                        }
                        break;
                    case QuestFilterSystemByCuriosity.CuriosityFilteringOperation.None:
                    default:
                        break;
                }

                if (curiositySearchFailed)
                {
                    continue;
                }

                //filter by displayed type if needed
                if (!string.IsNullOrEmpty(filter.DisplayedTypeVarName))
                {
                    QuestVariable displayedTypeVariable = this.GetQuestVariableByName(filter.DisplayedTypeVarName);
                    if (displayedTypeVariable != null)
                    {
                        string displayedType;
                        if (displayedTypeVariable.TryGetValue<string>(out displayedType))
                        {
                            if (curiosity.CuriosityDefinition.DisplayedType != displayedType)
                            {
                                continue;
                            }
                        }
                    }
                }

                curiositiesCount++;
                continue;
            }
        }

        // Max passes when the count is at most the threshold, Min when it is at least the
        // threshold. Example: 3 matching curiosities with a count variable of 2 give true for Min
        // (3 >= 2) and false for Max (3 <= 2 fails).
        switch (filter.CountOperation)
        {
            case QuestFilterSystemByCuriosity.CuriosityCountOperation.Max:
                return curiositiesCount <= variableCount;
            case QuestFilterSystemByCuriosity.CuriosityCountOperation.Min:
                return curiositiesCount >= variableCount;
        }
            
        // Any CountOperation other than Max or Min reaches this throw.
        throw new NotImplementedException();
    }

    /// <summary>
    /// Used in Filtering functions.
    /// </summary>
    /// <param name="filter">Filter operator</param>
    /// <param name="planet">PlanetNode</param>
    /// <returns>true if the filter operation is met with the provided planet instance</returns>
    private bool FilterPlanetByCuriosity(QuestFilterPlanetByCuriosity filter, Planet planet)
    {
        // Mirrors FilterSystemByCuriosity but only looks at the curiosities of one planet, and
        // uses the planet-specific operation enums; the threshold again defaults to 1.
        int curiositiesCount = 0;
        int variableCount = 1;
        Empire empire = null;

        //Evaluating dynamic count value
        if (!string.IsNullOrEmpty(filter.CountVarName))
        {
            QuestVariable countVariable = this.GetQuestVariableByName(filter.CountVarName);
            if (countVariable != null)
            {
                int count;
                if (countVariable.TryGetValue<int>(out count))
                {
                    variableCount = count;
                }
                else
                {
                    Quest.LogError("[Quests] A FilterPlanetByCuriosity has an invalid CountVarName!");
                }
            }
        }

        //Evaluating dynamic empire value
        if (!string.IsNullOrEmpty(filter.EmpireVarName))
        {
            QuestVariable empireVariable = this.GetQuestVariableByName(filter.EmpireVarName);
            if (empireVariable != null)
            {
                if (empireVariable.TryGetValue<Empire>(out empire) == false)
                {
                    Quest.LogError("[Quests] A FilterPlanetByCuriosity has an invalid EmpireVarName!");
                }
            }
        }

        //Evaluation of curiosities count that match the filter parameters
        for (int ic = 0; ic < planet.Curiosities.Count; ic++)
        {
            Curiosity curiosity = planet.Curiosities[ic];

            //filter curiosity operation (can be searched, can be uncovered ...)
            bool curiositySearchFailed = false;
            // As in the system variant, a missing empire logs an error for each curiosity and
            // leaves that curiosity counted.
            switch (filter.FilteringOperation)
            {
                case QuestFilterPlanetByCuriosity.PlanetCuriosityFilteringOperation.CanBeSearched:
                    if (empire != null)
                    {
                        curiositySearchFailed = curiosity.CanBeSearched(empire) == false;
                    }
                    else
                    {
                        Quest.LogError("[Quests] A FilterPlanetByCuriosity has a filtering operation defined but an invalid EmpireVarName!");
                    }
                    break;
                case QuestFilterPlanetByCuriosity.PlanetCuriosityFilteringOperation.CanBeSeen:
                    if (empire != null)
                    {
                        curiositySearchFailed = curiosity.CanBeSeen(empire) == false;
                    }
                    else
                    {
                        Quest.LogError("[Quests] A FilterPlanetByCuriosity has a filtering operation defined but an invalid EmpireVarName!");
                    }
                    break;
                case QuestFilterPlanetByCuriosity.PlanetCuriosityFilteringOperation.None:
                default:
                    break;
            }

            if (curiositySearchFailed)
            {
                continue;
            }

            //filter by displayed type if needed
            if (!string.IsNullOrEmpty(filter.DisplayedTypeVarName))
            {
                QuestVariable displayedTypeVariable = this.GetQuestVariableByName(filter.DisplayedTypeVarName);
                if (displayedTypeVariable != null)
                {
                    string displayedType;
                    if (displayedTypeVariable.TryGetValue<string>(out displayedType))
                    {
                        if (curiosity.CuriosityDefinition.DisplayedType != displayedType)
                        {
                            continue;
                        }
                    }
                }
            }

            curiositiesCount++;
            continue;
        }

        // Example: a planet with no matching curiosity and the default threshold of 1 passes Max
        // (0 <= 1) and fails Min (0 >= 1 is false).
        switch (filter.CountOperation)
        {
            case QuestFilterPlanetByCuriosity.PlanetCuriosityCountOperation.Max:
                return curiositiesCount <= variableCount;
            case QuestFilterPlanetByCuriosity.PlanetCuriosityCountOperation.Min:
                return curiositiesCount >= variableCount;
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// Used in Filtering functions.
    /// </summary>
    /// <param name="filter">Filter operator</param>
    /// <param name="system">StarSystemNode</param>
    /// <returns>true if the filter operation is met with the provided system instance</returns>
    private bool FilterSystemByDistance(QuestFilterSystemByDistance filter, StarSystemNode system)
    {
        // Without an origin variable name there is nothing to measure from, so every system fails
        // with a warning.
        if (string.IsNullOrEmpty(filter.OriginVarName))
        {
            Diagnostics.LogWarning("QuestFilterSystemByDistance: OriginVarName is null or empty");
            return false;
        }

        QuestVariable originVar = this.GetQuestVariableByName(filter.OriginVarName);
        if (originVar != null)
        {
            // The origin may be stored as a StarSystemNode or as a ColonizedStarSystem, whose Node
            // is used; any other value logs an error and fails the system.
            StarSystemNode origin;
            if (originVar.TryGetValue<StarSystemNode>(out origin) == false)
            {
                ColonizedStarSystem colonizedStarSystem;
                if (originVar.TryGetValue<ColonizedStarSystem>(out colonizedStarSystem) == false)
                {
                    Diagnostics.LogError("QuestFilterSystemByDistance: Could not retrieve StarSystemNode object");
                    return false;
                }

                origin = colonizedStarSystem.Node;
            }

            // The distance test itself belongs to the filter, which is given the current
            // positioning service target.
            return filter.Check(system, origin, this.positioningService.Target);
        }

        // A named variable that cannot be found fails the system without any log.
        return false;
    }

    /// <summary>
    /// Used in Filtering functions.
    /// </summary>
    /// <param name="filter">Filter operator</param>
    /// <param name="shipDesign">ShipDesign</param>
    /// <returns>true if the filter operation is met with the provided ship design</returns>
    private bool FilterShipDesignByModule(QuestFilterShipDesignByModule filter, ShipDesign shipDesign)
    {
        // All module matching is done by the filter object itself.
        return filter.Check(shipDesign);
    }

    /// <summary>
    /// Used in Filtering functions.
    /// </summary>
    private bool FilterDifferentEntity(QuestFilterDifferentEntity filter, IGameEntity entity1)
    {
        // Same pattern as the distance filter: the variable named by EntityVarName must hold an
        // IGameEntity, and the comparison with entity1 is left to filter.Check. A missing name, a
        // missing variable or a value of the wrong type all give false.
        if (string.IsNullOrEmpty(filter.EntityVarName))
        {
            Diagnostics.LogWarning("QuestFilterSystemByDistance: EntityVarName is null or empty");
            return false;
        }

        QuestVariable entityVar = this.GetQuestVariableByName(filter.EntityVarName);
        if (entityVar != null)
        {
            IGameEntity entity2;
            if (entityVar.TryGetValue<IGameEntity>(out entity2) == false)
            {
                Diagnostics.LogError("QuestFilterSystemByDistance: Could not retrieve StarSystemNode object");
                return false;
            }

            return filter.Check(entity1, entity2);
        }

        return false;
    }

    /// <summary>
    /// Compares the candidate string with the string held by the variable named in
    /// StringValueVarName through filter.Check. A missing name, a missing variable or a non-string
    /// value gives false.
    /// </summary>
    private bool FilterSameString(QuestFilterByStringValue filter, string string1)
    {
        if (string.IsNullOrEmpty(filter.StringValueVarName))
        {
            Diagnostics.LogWarning("QuestFilterByStringValue: StringValueVarName is null or empty");
            return false;
        }

        QuestVariable stringValueVar = this.GetQuestVariableByName(filter.StringValueVarName);
        if (stringValueVar != null)
        {
            string string2;
            if (stringValueVar.TryGetValue<string>(out string2) == false)
            {
                Diagnostics.LogError("QuestFilterByStringValue: Could not retrieve string object");
                return false;
            }

            return filter.Check(string1, string2);
        }

        return false;
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Used in SorterFunctions.
    /// </summary>
    /// <param name="sorter">Sorter operator</param>
    /// <param name="constellations">List of object subject to the sorting</param>
    /// <returns>IEnumerable&lt;Constellation&gt;</returns>
    private IEnumerable<Constellation> SortConstellationByDistance(QuestSorterConstellationByDistance sorter, IEnumerable<Constellation> constellations)
    {
        // On any failure the sorters return null rather than an empty sequence, so callers must
        // handle a null result.
        if (string.IsNullOrEmpty(sorter.OriginVarName))
        {
            Diagnostics.LogError("QuestSorterConstellationByDistance: OriginVarName is null or empty");
            return null;
        }

        QuestVariable originVar = this.GetQuestVariableByName(sorter.OriginVarName);
        if (originVar != null)
        {
            // The origin constellation is resolved in this order: a Constellation value, then the
            // Constellation of a GameNode, then the Constellation of a ColonizedStarSystem's Node.
            Constellation origin;
            if (originVar.TryGetValue<Constellation>(out origin) == false)
            {
                GameNode originASNode;
                if (originVar.TryGetValue<GameNode>(out originASNode) == false)
                {
                    ColonizedStarSystem originSSNodeColonized;
                    if (originVar.TryGetValue<ColonizedStarSystem>(out originSSNodeColonized) == false)
                    {
                        Diagnostics.LogError("QuestSorterConstellationByDistance: Could not retrieve constellation object");
                        return null;
                    }
                    else
                    {
                        origin = originSSNodeColonized.Node.Constellation;
                    }
                }
                else
                {
                    origin = originASNode.Constellation;
                }
            }

            // Ordering by distance from the resolved origin is done by the sorter itself.
            return sorter.Check(constellations, origin);
        }

        return null;
    }

    /// <summary>
    /// Used in SorterFunctions.
    /// </summary>
    /// <param name="sorter">Sorter operator</param>
    /// <param name="systems">List of object subject to the sorting</param>
    /// <returns>IEnumerable&lt;StarSystemNode&gt;</returns>
    private IEnumerable<StarSystemNode> SortSystemByDistance(QuestSorterSystemByDistance sorter, IEnumerable<StarSystemNode> systems)
    {
        if (string.IsNullOrEmpty(sorter.OriginVarName))
        {
            Diagnostics.LogError("QuestSorterSystemByDistance: OriginVarName is null or empty");
            return null;
        }

        QuestVariable originVar = this.GetQuestVariableByName(sorter.OriginVarName);
        if (originVar != null)
        {
            // The origin is a GameNode if the variable holds one; otherwise a ColonizedStarSystem
            // supplies its Node. Anything else logs an error and yields null.
            GameNode origin;
            if (originVar.TryGetValue<GameNode>(out origin) == false)
            {
                ColonizedStarSystem originSSNodeColonized;
                if (originVar.TryGetValue<ColonizedStarSystem>(out originSSNodeColonized) == false)
                {
                    Diagnostics.LogError("QuestSorterSystemByDistance: Could not retrieve StarSystemNode object");
                    return null;
                }
                else
                {
                    origin = originSSNodeColonized.Node;
                }
            }

            // The sorter also receives the current positioning service target, as
            // FilterSystemByDistance does.
            return sorter.Check(systems, origin, this.positioningService.Target);
        }

        return null;
    }

    /// <summary>
    /// Used in SorterFunctions
    /// </summary>
    /// <param name="sorter">Sorter operator</param>
    /// <param name="systems">List of object subject to the sorting</param>
    /// <returns>IEnumerable&lt;StarSystemNode&gt;</returns>
    private IEnumerable<StarSystemNode> SortSystemByQuestNodeRank(QuestSorterSystemByQuestNodeRank sorter, IEnumerable<StarSystemNode> systems)
    {
        // Ranking is done entirely by the sorter object.
        return sorter.Sort(systems);
    }

    /// <summary>
    /// Used in SorterFunctions
    /// </summary>
    /// <param name="sorter">Sorter operator</param>
    /// <param name="planets">List of object subject to the sorting</param>
    /// <returns>IEnumerable&lt;Planet&gt;</returns>
    private IEnumerable<Planet> SortRemovePlanetsOfSameSystem(QuestSorterRemovePlanetsOfSameSystem sorter, IEnumerable<Planet> planets)
    {
        // Removing planets that share a system is done by the sorter object; this method only
        // passes the input through.
        return sorter.Sort(planets);
    }

    #endregion

    /// <summary>
    /// Raised through NotifyEffectsChange after each successful add or remove, and on every
    /// UpdateQuestEffects pass.
    /// </summary>
    public event EventHandler QuestEffectsChanged;

    public void AddEffect(GameEntityGUID guid, ulong questInstanceID, StaticString effectName, QuestEffectContext context)
    {
        // GUIDs must be unique. If an effect is already stored under this GUID, the call logs an
        // error and returns, leaving the existing effect untouched.
        QuestEffect questEffect = this.GetEffect(guid);
        if (questEffect != null)
        {
            Quest.LogError("[Quests] Cannot add quest effect {0}, effect already exists!", effectName);
            return;
        }

        IDatabase<QuestEffectDefinition> questEffectDefinitionDB = Databases.GetDatabase<QuestEffectDefinition>(false);
        QuestEffectDefinition questEffectDefinition;
        // The effect is created only when a QuestEffectDefinition with this name exists; otherwise
        // only an error is logged and nothing changes.
        if(questEffectDefinitionDB.TryGetValue(effectName, out questEffectDefinition) == true)
        {
            questEffect = new QuestEffect(guid, questInstanceID, questEffectDefinition, context);
            // Order of steps: the effect is stored, applied, registered with the entity
            // repository, and only then announced, so listeners find it both here and in the
            // repository.
            this.questEffects.Add(guid, questEffect);
            questEffect.ApplyEffect();

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            gameEntityRepositoryService.Register(questEffect);

            this.NotifyEffectsChange();
        }
        else
        {
            Quest.LogError("[Quests] Cannot add quest effect {0}, no QuestEffectDefinition with this name in the database!", effectName);
        }        
    }

    public void RemoveEffect(GameEntityGUID guid)
    {
        // An unknown GUID is a no-op and raises no event. Removal reverses AddEffect: the effect
        // is unapplied, dropped from the dictionary, unregistered, then announced.
        QuestEffect questEffect = this.GetEffect(guid);
        if (questEffect != null)
        {
            questEffect.RemoveEffect();
            this.questEffects.Remove(guid);

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            gameEntityRepositoryService.Unregister(questEffect);

            this.NotifyEffectsChange();
        }
    }

    public QuestEffect GetEffect(GameEntityGUID guid)
    {
        // Returns null when no effect is stored under the GUID.
        if (this.questEffects.ContainsKey(guid))
        {
            return this.questEffects[guid];
        }

        return null;
    }

    public void NotifyEffectsChange()
    {
        // The event is null when nobody has subscribed, so it is only invoked when it has
        // handlers.
        if(this.QuestEffectsChanged != null)
        {
            this.QuestEffectsChanged(this, new EventArgs());
        }
    }

    public void RemoveEffectsOfQuest(ulong questInstanceID)
    {
        // Keys are collected and removed after the loop, because a dictionary cannot be changed
        // while it is being enumerated. Each matching effect is unapplied and unregistered during
        // the loop itself.
        List<ulong> guidList = new List<ulong>();

        foreach(KeyValuePair<ulong, QuestEffect> kvp in this.questEffects)
        {
            if(kvp.Value.QuestInstanceID == questInstanceID)
            {
                guidList.Add(kvp.Key);
                QuestEffect questEffect = kvp.Value;
                global::Game.AssertNotNull(questEffect);
                questEffect.RemoveEffect();
                Services.GetService<IGameEntityRepositoryService>().Unregister(questEffect);
            }
        }

        // The change event is raised only if at least one effect belonged to the quest.
        if(guidList.Count > 0)
        {
            for (int i = 0; i < guidList.Count; i++)
            {
                this.questEffects.Remove(guidList[i]);
            }
            this.NotifyEffectsChange();
        }
    }

    private void UpdateQuestEffects()
    {
        // Two passes for the same enumeration reason: effects whose RemainingTurns has reached
        // zero or below are gathered first, then removed.
        List<QuestEffect> finishedEffects = new List<QuestEffect>();
        foreach(QuestEffect questEffect in this.questEffects.Values)
        {
            if(questEffect.RemainingTurns <= 0)
            {
                finishedEffects.Add(questEffect);
            }
        }

        for(int i = 0; i < finishedEffects.Count; i++)
        {
            QuestEffect questEffect = finishedEffects[i];
            questEffect.RemoveEffect();
            this.questEffects.Remove(questEffect.GUID);

            IEventService eventService = Services.GetService<IEventService>();
            // Each finished effect is announced through EventQuestEffectFinished before it is
            // unregistered from the entity repository.
            eventService.Notify(new EventQuestEffectFinished(questEffect));

            Services.GetService<IGameEntityRepositoryService>().Unregister(questEffect);
        }

        // Raised on every call, even when no effect finished during this pass.
        this.NotifyEffectsChange();
    }

    #region UnitTest

    [UnitTestMethod("Game/Quests")]
    public static void UnitTest_VariableSerialization()
    {
        // Each block writes a variable's name and value into a memory stream through an
        // XmlSerializer rooted at "Root", rewinds, reads them back into an empty QuestVariable,
        // then compares the two.
        QuestVariable qv1 = new QuestVariable("testInt", 3);
        QuestVariable qv2 = new QuestVariable();

        IQuestManagementService qms = Services.GetService<IQuestManagementService>();

        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            using (Serializer serializer = new XmlSerializer(stream, Serializer.SerializationMode.Write, new XmlSerializer.Settings("Root")))
            {
                qv1.Name = serializer.SerializeElement<string>("Name", qv1.Name);
                qv1.Object = qms.SerializeVariable(serializer, null, qv1.Object);
            }

            // Rewinding is needed so the reading serializer starts at the beginning of the XML
            // that was just written.
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            using (Serializer serializer = new XmlSerializer(stream, Serializer.SerializationMode.Read, new XmlSerializer.Settings("Root")))
            {
                qv2.Name = serializer.SerializeElement<string>("Name", qv2.Name);
                qv2.Object = qms.SerializeVariable(serializer, null, qv2.Object);
            }
        }

        // The int round trip must keep both the name and the value 3.
        bool sca = qv1.Name == qv2.Name;
        bool scc = (int)qv1.Object == (int)qv2.Object;
        if (!sca || !scc)
        {
            Assert.Fail(string.Empty);
        }

        // Round trip of a null value; the comparison below is by reference, so it passes when both
        // values are null.
        QuestVariable qv3 = new QuestVariable("testNull", null);
        QuestVariable qv4 = new QuestVariable();

        qms = Services.GetService<IQuestManagementService>();

        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            using (Serializer serializer = new XmlSerializer(stream, Serializer.SerializationMode.Write, new XmlSerializer.Settings("Root")))
            {
                qv3.Name = serializer.SerializeElement<string>("Name", qv3.Name);
                qv3.Object = qms.SerializeVariable(serializer, null, qv3.Object);
            }

            stream.Seek(0, System.IO.SeekOrigin.Begin);

            using (Serializer serializer = new XmlSerializer(stream, Serializer.SerializationMode.Read, new XmlSerializer.Settings("Root")))
            {
                qv4.Name = serializer.SerializeElement<string>("Name", qv4.Name);
                qv4.Object = qms.SerializeVariable(serializer, null, qv4.Object);
            }
        }

        bool sna = qv3.Name == qv4.Name;
        bool snc = qv3.Object == qv4.Object;
        if (!sna || !snc)
        {
            Assert.Fail(string.Empty);
        }
        
        // These last two round trips, a List<int> and a list of droppables, are not compared
        // afterwards; they pass unless serialization throws.
        List<int> testList = new List<int>();
        testList.Add(1);
        testList.Add(2);
        testList.Add(3);

        QuestVariable qv5 = new QuestVariable("testInt", testList);
        QuestVariable qv6 = new QuestVariable();

        qms = Services.GetService<IQuestManagementService>();

        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            using (Serializer serializer = new XmlSerializer(stream, Serializer.SerializationMode.Write, new XmlSerializer.Settings("Root")))
            {
                qv5.Name = serializer.SerializeElement<string>("Name", qv5.Name);
                qv5.Object = qms.SerializeVariable(serializer, null, qv5.Object);
            }

            stream.Seek(0, System.IO.SeekOrigin.Begin);

            using (Serializer serializer = new XmlSerializer(stream, Serializer.SerializationMode.Read, new XmlSerializer.Settings("Root")))
            {
                qv6.Name = serializer.SerializeElement<string>("Name", qv6.Name);
                qv6.Object = qms.SerializeVariable(serializer, null, qv6.Object);
            }
        }
        
        List<IDroppable> testDroppableList = new List<IDroppable>();
        testDroppableList.Add(new DroppableResource("EmpireMoney", 100));
        testDroppableList.Add(new DroppableInteger());

        QuestVariable qv7 = new QuestVariable("testInt", testDroppableList);
        QuestVariable qv8 = new QuestVariable();

        qms = Services.GetService<IQuestManagementService>();

        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            using (Serializer serializer = new XmlSerializer(stream, Serializer.SerializationMode.Write, new XmlSerializer.Settings("Root")))
            {
                qv7.Name = serializer.SerializeElement<string>("Name", qv7.Name);
                qv7.Object = qms.SerializeVariable(serializer, null, qv7.Object);
            }

            stream.Seek(0, System.IO.SeekOrigin.Begin);

            using (Serializer serializer = new XmlSerializer(stream, Serializer.SerializationMode.Read, new XmlSerializer.Settings("Root")))
            {
                qv8.Name = serializer.SerializeElement<string>("Name", qv8.Name);
                qv8.Object = qms.SerializeVariable(serializer, null, qv8.Object);
            }
        }
    }

    [UnitTestMethod("Game/Quests")]
    public static void UnitTest_VariableComparison()
    {
        // Needs a running game with at least two empires, since Empires[0] and Empires[1] are
        // read.
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;

        List<Empire> empires = new List<Empire>();
        empires.Add(game.Empires[0]);
        empires.Add(game.Empires[1]);

        // Six variables: null, an int, a string, an Empire array, a List<Empire>, and a second
        // array with the same two empires.
        QuestVariable qv1 = new QuestVariable("chien", null);
        QuestVariable qv2 = new QuestVariable("chat", 2);
        QuestVariable qv3 = new QuestVariable("poule", "bonjour");
        QuestVariable qv4 = new QuestVariable("mocassin", new Empire[] { game.Empires[0], game.Empires[1]});
        QuestVariable qv5 = new QuestVariable("marcassin", empires);
        QuestVariable qv6 = new QuestVariable("mocassin en marcassin", new Empire[] { game.Empires[0], game.Empires[1] });

        // Values of different kinds must never compare equal, and null must match none of the
        // others.
        if (qv1.HasSameValue(qv2) || qv1.HasSameValue(qv3) || qv1.HasSameValue(qv4) || qv1.HasSameValue(qv5) || qv1.HasSameValue(qv6))
        {
            Assert.Fail(string.Empty);
        }

        if (qv2.HasSameValue(qv3) || qv2.HasSameValue(qv4) || qv2.HasSameValue(qv5) || qv2.HasSameValue(qv6))
        {
            Assert.Fail(string.Empty);
        }

        if (qv3.HasSameValue(qv4) || qv3.HasSameValue(qv5) || qv3.HasSameValue(qv6))
        {
            Assert.Fail(string.Empty);
        }

        // The array, the list and the second array hold the same empires in the same order, and
        // the test requires all of them to compare equal. So HasSameValue must compare contents,
        // not container type or variable name.
        if (qv4.HasSameValue(qv5) == false || qv4.HasSameValue(qv6) == false)
        {
            Assert.Fail(string.Empty);
        }

        if (qv5.HasSameValue(qv6) == false)
        {
            Assert.Fail(string.Empty);
        }
    }

    #endregion

    #region Serialization

    private object SerializeNullValue(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        // Each Serialize* callback serves both directions. In write mode the source value is
        // written under "Value"; in read mode the value returned by the serializer replaces source
        // and is returned.
        source = serializer.SerializeElement<QuestVariable.NullValue>("Value", (QuestVariable.NullValue)source);

        return source;
    }

    private object SerializeInt(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        source = serializer.SerializeElement<int>("Value", (int)source);

        return source;
    }

    private object SerializeFloat(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        source = serializer.SerializeElement<float>("Value", (float)source);

        return source;
    }

    private object SerializeBool(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        source = serializer.SerializeElement<bool>("Value", (bool)source);

        return source;
    }

    private object SerializeULong(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        source = serializer.SerializeElement<ulong>("Value", (ulong)source);

        return source;
    }

    private object SerializeString(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        // The as cast turns a non-string source into null before it is written.
        source = serializer.SerializeElement<string>("Value", source as string);

        return source;
    }

    private object SerializeStaticString(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        source = serializer.SerializeElement<StaticString>("Value", source as StaticString);

        return source;
    }

    private object SerializeSerializable(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        // The type name is written with the value so the concrete ISerializable type can be
        // recreated when reading; the element is marked Required.
        source = serializer.SerializeElement<ISerializable>("Value", source as ISerializable, SerializationOption.SerializeTypeName | SerializationOption.Required);

        return source;
    }

    private object SerializeGUID(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        source = serializer.SerializeElement<GameEntityGUID>("Value", (GameEntityGUID)source);

        return source;
    }

    private object SerializeGalaxy(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        // Nothing is written or read here. Both modes return the current game's Galaxy, so after
        // loading, a galaxy value points at the live galaxy.
        source = this.Game.Galaxy;

        return source;
    }

    private object SerializeEnumerable(IElementsSerializer serializer, IVersionProvider provider, object source)
    {
        // Write mode records "Count" before the elements, because the reader needs it to know how
        // many elements follow. Each element then goes through SerializeVariable, which picks a
        // callback for that element.
        IEnumerable enumerable = source as IEnumerable;

        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            int count = 0;

            // The count is found by a full enumeration, since a plain IEnumerable exposes no
            // Count.
            IEnumerator elementEnumerator = enumerable.GetEnumerator();
            while (elementEnumerator.MoveNext())
            {
                ++count;
            }

            serializer.SerializeElement<int>("Count", count);

            foreach (object enumerableObject in enumerable)
            {
                this.questManagementService.Target.SerializeVariable(serializer, provider, enumerableObject);
            }
        }
        else
        {
            // In read mode the rebuilt value is always a List<object>, whatever collection type
            // was written.
            int count = 0;
            count = serializer.SerializeElement<int>("Count", count);

            List<object> elements = new List<object>();

            for (int i = 0; i < count; ++i)
            {
                object element = null;
                element = this.questManagementService.Target.SerializeVariable(serializer, provider, element);

                elements.Add(element);
            }

            source = elements;
        }

        return source;
    }
    #endregion Serialization

    public IDatabase<Droplist> Droplists
    {
        get;
        private set;
    }

    public LesserEmpire LesserEmpire
    {
        get;
        private set;
    }

    public PirateEmpire PirateEmpire
    {
        get;
        private set;
    }

    public IDatabase<QuestDefinition> QuestDefinitions
    {
        get;
        private set;
    }

    public IDatabase<TutorialDefinition> TutorialDefinitions
    {
        get;
        private set;
    }

    public IDatabase<QuestTriggeringProbabilityDefinition> QuestTriggeringProbabilityDefinitions
    {
        get;
        private set;
    }

    public IDatabase<QuestTriggeringMutualExclusionDefinition> QuestTriggeringMutualExclusionDefinitions
    {
        get;
        private set;
    }

    private Engine Engine
    {
        get;
        set;
    }

    private IEventService EventService
    {
        get;
        set;
    }

    private ITutorialManagementService TutorialManagementService
    {
        get;
        set;
    }

    private PlayerController PlayerController
    {
        get
        {
            // The player controller is looked up lazily, only while the cached field is null and a
            // game exists. The service weak reference is resolved once and then reused.
            if (this.playerController == null && this.Game != null)
            {
                if (this.playerControllerRepositoryService == null)
                {
                    this.playerControllerRepositoryService = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
                }

                IPlayerControllerRepositoryControl ipcrc = this.playerControllerRepositoryService.Target as IPlayerControllerRepositoryControl;
                // If the repository target does not implement IPlayerControllerRepositoryControl,
                // the field stays null and the lookup is tried again on the next get.
                if(ipcrc != null)
                {
                    // Only the controller registered under the id "server" is used.
                    this.playerController = ipcrc.GetPlayerControllerById("server");
                }
            }
            return this.playerController;
        }
        set
        {
            // Assigning null clears the cache, so the next get performs a fresh lookup.
            this.playerController = value;
        }
    }

    private List<Type> QuestTriggeringEvents
    {
        get;
        set;
    }

    private List<Type> QuestLinkedEvents
    {
        get;
        set;
    }

    public QuestOccurrence GetQuestOccurence(StaticString questDefinitionName)
    {
        QuestOccurrence questOccurrence;
        // Returns null when no occurrence is recorded for this quest definition name.
        if (questOccurrences.TryGetValue(questDefinitionName, out questOccurrence))
        {
            return questOccurrence;
        }
        return null;
    }
}
