/*
 * Decides whether quests may start, works out their variables and reward previews, and starts
 * them. Game events enter through HandleEvent, which sends registered triggering event types to
 * TryTriggerQuestsFromGameEvent, pushes localized-name changes to running executables, and runs
 * linked quests. Both event triggers and QuestQuestTrigger activations reroll subcategory
 * eligibility with RefreshSubcategoriesEligibility before handing tags and empires to
 * questManagementService.Target. CheckRepetition and CheckVariables return false to reject a
 * candidate, and CheckVariables also fills the caller's variable and instruction lists. Trigger
 * registers one Quest per participant under a shared QuestExecutable. DiscriminateQuests and
 * BuildSubcategoriesEligibility build the tables that the eligibility refresh reads.
 */
using Cyrotor;

using Cyrotor.AI.Common;




using Cyrotor.Query;


using Cyrotor.Serialization;

using Cyrotor.Unity.Audio;

using Cyrotor.Unity.Event;

using Cyrotor.Unity.Framework;

using Cyrotor.Unity.Game;


using Cyrotor.Unity.Gui;

using Cyrotor.Unity.Localization;


using Cyrotor.Unity.Runtime;

using Cyrotor.Unity.Session;

using Cyrotor.Unity.Simulation;

using Cyrotor.Unity.Steam;






using ICSharpCode.SharpZipLib.Zip;

using Newtonsoft.Json;

using System;

using System.Collections.Generic;

using System.Linq;


using UnityEngine;

using UnityEngine.SceneManagement;

using UnityEngine.UI;



public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, System.Collections.IEnumerable

{

    /// <summary>
    /// Tests one repetition level for a candidate quest: the name, category or subcategory it
    /// shares with earlier occurrences. repetitionType picks which QuestDefinition field running
    /// executables are compared on, and it also appears in the log text. The checks run in a fixed
    /// order (per game, per empire, concurrent, concurrent per empire, cooldown), and the first one
    /// that fails returns false. A limit of zero or below turns its check off. questName is used
    /// only for logging.
    /// </summary>
    private bool CheckRepetitionRules(StaticString questName, StaticString occurrenceTableKey, Dictionary<StaticString, QuestOccurrence> occurrenceTable, Empire empire, QuestDefinition.RepetitionRules rules, string repetitionType)

    {

        QuestOccurrence questOccurrence;

        // With no rules, or no occurrence record for the key, every check below is skipped and the
        // quest passes. This includes the concurrent-instance counts, which sit inside this block.
        if (rules != null && occurrenceTable.TryGetValue(occurrenceTableKey, out questOccurrence))

        {

            // Example: with NumberOfOccurrencesPerGame = 2 and two occurrences already this game,
            // 2 >= 2 rejects the quest.
            if (rules.NumberOfOccurrencesPerGame > 0 && questOccurrence.NumberOfOccurrencesThisGame >= rules.NumberOfOccurrencesPerGame)

            {

                if (GameManager.Preferences.QuestVerboseMode)

                {

                    Quest.Log("[Quests] Quest '{0}' didn't trigger because of {3} repetition, NumberOfOccurencesPerGame = {1} and NumberOfOccurencesThisGame = {2}", new object[]

                    {

                        questName,

                        rules.NumberOfOccurrencesPerGame,

                        questOccurrence.NumberOfOccurrencesThisGame,

                        repetitionType

                    });

                }

                return false;

            }

            // The per-empire counters are indexed by empire.Index, so the occurrence array has to
            // cover that index.
            if (rules.NumberOfOccurrencesPerEmpire > 0 && questOccurrence.NumberOfOccurrencesForThisEmpireSoFar[empire.Index] >= rules.NumberOfOccurrencesPerEmpire)

            {

                if (GameManager.Preferences.QuestVerboseMode)

                {

                    Quest.Log("[Quests] Quest '{0}' didn't trigger because of {3} repetition, NumberOfOccurencesPerEmpire = {1} and NumberOfOccurrencesForThisEmpireSoFar = {2}", new object[]

                    {

                        questName,

                        rules.NumberOfOccurrencesPerEmpire,

                        questOccurrence.NumberOfOccurrencesForThisEmpireSoFar[empire.Index],

                        repetitionType

                    });

                }

                return false;

            }

            if (rules.NumberOfConcurrentInstances > 0)

            {

                // Counts down from the limit, once per running executable whose key matches. With
                // a limit of 2, the second match brings it to 0 and rejects. A quest is therefore
                // refused once the number of running matches reaches the limit.
                int remainingInstances = rules.NumberOfConcurrentInstances;

                foreach (QuestExecutable executable in this.questExecutables.Values)

                {

                    StaticString comparedKey;

                    // Any repetitionType other than Category or SubCategory falls through to
                    // comparing by definition name.
                    switch (repetitionType)

                    {

                        case "Category":

                            comparedKey = executable.QuestDefinition.Category;

                            break;

                        case "SubCategory":

                            comparedKey = executable.QuestDefinition.SubCategory;

                            break;

                        case "Name":

                        default:

                            comparedKey = executable.QuestDefinition.Name;

                            break;

                    }

                    if (occurrenceTableKey == comparedKey)

                    {

                        remainingInstances--;

                        if (remainingInstances <= 0)

                        {

                            if (GameManager.Preferences.QuestVerboseMode)

                            {

                                Quest.Log("[Quests] {0} didn't trigger because of {2} repetition, their are too many concurrent instances (NumberOfMaxConcurrentInstances = {1})", new object[]

                                {

                                    questName,

                                    rules.NumberOfConcurrentInstances,

                                    repetitionType

                                });

                            }

                            return false;

                        }

                    }

                }

            }

            if (rules.NumberOfConcurrentInstancesPerEmpire > 0)

            {

                int remainingInstancesPerEmpire = rules.NumberOfConcurrentInstancesPerEmpire;

                foreach (QuestExecutable executable in this.questExecutables.Values)

                {

                    // Only executables in which this empire takes part count toward the per-empire
                    // concurrent limit.
                    if (executable.GetParticipant(empire.Index) != null)

                    {

                        StaticString comparedKey;

                        switch (repetitionType)

                        {

                            case "Category":

                                comparedKey = executable.QuestDefinition.Category;

                                break;

                            case "SubCategory":

                                comparedKey = executable.QuestDefinition.SubCategory;

                                break;

                            case "Name":

                            default:

                                comparedKey = executable.QuestDefinition.Name;

                                break;

                        }

                        if (occurrenceTableKey == comparedKey)

                        {

                            remainingInstancesPerEmpire--;

                            if (remainingInstancesPerEmpire <= 0)

                            {

                                if (GameManager.Preferences.QuestVerboseMode)

                                {

                                    Quest.Log("[Quests] {0} didn't trigger because of {2} repetition, their are too many concurrent instances per empire (NumberOfMaxConcurrentInstancesPerEmpire = {1})", new object[]

                                    {

                                        questName,

                                        rules.NumberOfConcurrentInstancesPerEmpire,

                                        repetitionType

                                    });

                                }

                                return false;

                            }

                        }

                    }

                }

            }

            // A negative LastCompletedOnTurn means the quest has not been completed yet, so no
            // cooldown applies.
            if (rules.Cooldown > 0 && questOccurrence.LastCompletedOnTurn >= 0)

            {

                int elapsedTurns = this.Game.Turn - questOccurrence.LastCompletedOnTurn;

                // The cooldown is scaled by the cached game speed multiplier and rounded up. For
                // example, a cooldown of 3 with a multiplier of 1.5 gives 4.5, which becomes 5
                // turns.
                int cooldownTurns = (int)Math.Ceiling((double)(rules.Cooldown * this.cachedGameSpeedMultiplier));

                // Rejects while the elapsed turns are less than or equal to the cooldown.
                // Completed on turn 10 with a 5-turn cooldown, the quest is still blocked on turn
                // 15 (elapsed 5) and can trigger from turn 16.
                if (cooldownTurns >= elapsedTurns)

                {

                    if (GameManager.Preferences.QuestVerboseMode)

                    {

                        Quest.Log("[Quests] {0} didn't trigger because of {3}, Cooldown = {1} and ElapsedTime = {2}", new object[]

                        {

                            questName,

                            rules.Cooldown,

                            elapsedTurns,

                            repetitionType

                        });

                    }

                    return false;

                }

            }

        }

        return true;

    }







    /// <summary>
    /// Runs the three repetition levels in order (name, category, subcategory) and stops at the
    /// first failure. A null empire is rejected outright, because the per-empire counters need an
    /// index. The definition name is always passed as the first argument so that log lines name the
    /// quest even when a category rule blocks it.
    /// </summary>
    private bool CheckRepetition(QuestDefinition questDefinition, Empire empire)

    {

        if (empire == null)

        {

            return false;

        }

        if (!this.CheckRepetitionRules(questDefinition.Name, questDefinition.Name, this.questOccurrences, empire, questDefinition.Repetition, "Name"))

        {

            return false;

        }

        if (!this.CheckRepetitionRules(questDefinition.Name, questDefinition.Category, this.questCategoryOccurrences, empire, questDefinition.CategoryRepetition, "Category"))

        {

            return false;

        }

        if (!this.CheckRepetitionRules(questDefinition.Name, questDefinition.SubCategory, this.questSubCategoryOccurrences, empire, questDefinition.SubCategoryRepetition, "SubCategory"))

        {

            return false;

        }

        return true;

    }







    /// <summary>
    /// Evaluates each variable definition in order and appends the result to vars or globalVars,
    /// which belong to the caller and grow in place. Each evaluated name is registered as a
    /// temporary engine enumerable, so later definitions' queries can refer to earlier variables.
    /// Returns false at the first definition that cannot be evaluated. Variables added before that
    /// point stay in the lists. Auto-locked targets go into questTargetsToLock, and SendToClient
    /// string variables become localization instructions in pendingInstructions. Temporary
    /// enumerables are flushed on every exit after setup.
    /// </summary>
    private bool CheckVariables(QuestVariableDefinition[] questVariableDefinitions, List<QuestVariable> vars, List<QuestVariable> globalVars, List<QuestInstruction> pendingInstructions, List<IQuestTarget> questTargetsToLock, string participantsVarName = null, QuestManager.OnParticipantVariableFound callback = null)

    {

        // Returns true at once when there are no definitions, and State and Engine are left
        // untouched.
        if (questVariableDefinitions == null)

        {

            return true;

        }

        List<QuestVariable> clientVariables = new List<QuestVariable>();

        // State.QuestVariables is rebuilt for this evaluation: cleared, then refilled with the
        // existing local and global variables before the new ones are appended.
        this.State.QuestVariables.Clear();

        this.Engine.FlushTemporaryEnumerables();

        // Reseeds the query engine from the manager's seed sequence, so random query results
        // follow that sequence for each call.
        this.Engine.SetRandomSeed(this.GetNextRandomSeed());

        for (int i = 0; i < vars.Count; i++)

        {

            QuestVariable questVariable = vars[i];

            this.State.QuestVariables.Add(questVariable);

            // Registers existing variables by name so that queries in the definitions below can
            // read them through QueryQuestVariable.
            this.Engine.RegisterTemporaryEnumerable(questVariable.Name, new Engine.Enumerable(this.QueryQuestVariable));

        }

        for (int j = 0; j < globalVars.Count; j++)

        {

            QuestVariable globalVariable = globalVars[j];

            this.State.QuestVariables.Add(globalVariable);

            this.Engine.RegisterTemporaryEnumerable(globalVariable.Name, new Engine.Enumerable(this.QueryQuestVariable));

        }

        for (int k = 0; k < questVariableDefinitions.Length; k++)

        {

            QuestVariableDefinition questVariableDefinition = questVariableDefinitions[k];

            QuestVariable evaluatedVariable = new QuestVariable(questVariableDefinition.VarName);

            if (questVariableDefinition.IsGlobal)

            {

                QuestVariable existingGlobal = null;

                // Team takes precedence over Participants when looking for a stored global. The
                // loop stops at the first empire that already holds a global with this name.
                Empire[] empires = this.State.Team ?? this.State.Participants;

                if (empires != null)

                {

                    for (int l = 0; l < empires.Length && existingGlobal == null; l++)

                    {

                        Empire empire = empires[l];

                        existingGlobal = Enumerable.FirstOrDefault<QuestVariable>(this.State.GetGlobalVariablesForEmpire(empire.Index), (QuestVariable match) => match.Name.Equals(questVariableDefinition.VarName));

                    }

                }

                else

                {

                    // Without an empire context the fresh variable keeps a null Object, so it is
                    // evaluated below as if it were new.
                    Quest.LogError("[Quests] in quest {0} tried to access global variable {1} without empire context!", new object[]

                    {

                        this.State.QuestDefinition.Name,

                        questVariableDefinition.VarName

                    });

                }

                if (existingGlobal != null)

                {

                    // A clone of the stored global replaces the fresh variable. Its non-null
                    // Object then skips evaluation unless OverWriteGlobal is set.
                    evaluatedVariable = (existingGlobal.Clone() as QuestVariable);

                    if (GameManager.Preferences.QuestVerboseMode)

                    {

                        Quest.Log("[Quests] Quest {0} retrieved global variable {1}, with value {2}.", new object[]

                        {

                            this.State.QuestDefinition.Name,

                            questVariableDefinition.VarName,

                            evaluatedVariable.ToString()

                        });

                    }

                }

                else if (GameManager.Preferences.QuestVerboseMode)

                {

                    Quest.Log("[Quests] Quest {0} created global variable {1}.", new object[]

                    {

                        this.State.QuestDefinition.Name,

                        questVariableDefinition.VarName

                    });

                }

            }

            // Evaluates the variable when it is local, when it is a global that has no value yet,
            // or when the definition asks to overwrite an existing global. Otherwise the retrieved
            // global value is kept as it is.
            if (!questVariableDefinition.IsGlobal || evaluatedVariable.Object == null || questVariableDefinition.OverWriteGlobal)

            {

                if (questVariableDefinition is QuestDroplistVariableDefinition)

                {

                    QuestDroplistVariableDefinition questDroplistVariableDefinition = questVariableDefinition as QuestDroplistVariableDefinition;

                    // A droplist variable without a droplist name fails the whole check, not just
                    // this variable.
                    if (string.IsNullOrEmpty(questDroplistVariableDefinition.Droplist))

                    {

                        Quest.LogError("[Quests] DropList is null for variable '{0}' in quest '{1}'.", new object[]

                        {

                            evaluatedVariable.Name,

                            this.State.QuestDefinition.Name

                        });

                        this.Engine.FlushTemporaryEnumerables();

                        return false;

                    }

                    Empire targetEmpire = null;

                    // The result of TryGetTarget is not checked. If there is no empire target, the
                    // drop runs with a null empire.
                    this.TryGetTarget<Empire>(QuestManager.EmpireTargetName, out targetEmpire);

                    List<IDroppable> droppables = new List<IDroppable>();

                    // The drop fills the list, and the whole list becomes the variable's value. An
                    // empty drop rejects the quest.
                    this.questManagementService.Target.Drop(questDroplistVariableDefinition.Droplist, droppables, 0, targetEmpire, new object[0]);

                    if (droppables.Count > 0)

                    {

                        evaluatedVariable.Object = droppables;

                    }

                    else

                    {

                        if (GameManager.Preferences.QuestVerboseMode)

                        {

                            Quest.Log("[Quests] Could not pick an item in droplist {0} for variable '{1}' in quest '{2}'.", new object[]

                            {

                                questDroplistVariableDefinition.Droplist,

                                evaluatedVariable.Name,

                                this.State.QuestDefinition.Name

                            });

                        }

                        this.Engine.FlushTemporaryEnumerables();

                        return false;

                    }

                }

                else if (questVariableDefinition is QuestInterpretedVariableDefinition)

                {

                    QuestInterpretedVariableDefinition questInterpretedVariableDefinition = questVariableDefinition as QuestInterpretedVariableDefinition;

                    this.interpreterContext.Clear();

                    evaluatedVariable.Object = questInterpretedVariableDefinition.Evaluate(this.interpreterContext, this.State.Targets, this.State.QuestVariables);

                    // An interpreted variable must evaluate to a float. A null result, or any
                    // other type such as an int, rejects the quest.
                    if (evaluatedVariable.Object == null || !(evaluatedVariable.Object is float))

                    {

                        if (GameManager.Preferences.QuestVerboseMode)

                        {

                            Quest.Log("[Quests] {1}'s InterpretedVariable {0} returned {2} which is not a float", new object[]

                            {

                                questVariableDefinition.VarName,

                                this.State.QuestDefinition.Name,

                                evaluatedVariable.Object ?? "null"

                            });

                        }

                        this.Engine.FlushTemporaryEnumerables();

                        return false;

                    }

                }

                else if (questVariableDefinition.Query != null)

                {

                    try

                    {

                        // Locked targets are checked during the query unless the definition sets
                        // IgnoreLockedTargets. The flag is left as set here after the query
                        // finishes.
                        this.State.CheckLockedTargets = !questVariableDefinition.IgnoreLockedTargets;

                        List<object> queryResults = questVariableDefinition.Query.Execute(this.Engine);

                        // A query that returns null or no results rejects the quest, so an empty
                        // query acts as a prerequisite that failed.
                        if (queryResults == null || queryResults.Count == 0)

                        {

                            if (GameManager.Preferences.QuestVerboseMode)

                            {

                                Quest.Log("[Quests] {3}'s query returned null or empty list (type: {0}, expression: '{1}') for variable (name: '{2}') in quest {3}.", new object[]

                                {

                                    questVariableDefinition.Query.GetType().ToString(),

                                    questVariableDefinition.Query.ToString(),

                                    evaluatedVariable.Name,

                                    this.State.QuestDefinition.Name

                                });

                            }

                            this.Engine.FlushTemporaryEnumerables();

                            return false;

                        }

                        // With AutoLockTargets, only results that are game entities are queued for
                        // locking, by GUID. Other result types are kept in the variable but are
                        // not locked.
                        if (questVariableDefinition.AutoLockTargets)

                        {

                            for (int m = 0; m < queryResults.Count; m++)

                            {

                                IGameEntity gameEntity = queryResults[m] as IGameEntity;

                                if (gameEntity != null)

                                {

                                    QuestTargetEntity questTargetEntity;

                                    questTargetEntity.GUID = gameEntity.GUID;

                                    questTargetsToLock.Add(questTargetEntity);

                                }

                            }

                        }

                        evaluatedVariable.Object = queryResults;

                    }

                    catch (Exception exception)

                    {

                        // A query that throws is logged with its type and expression, and then
                        // rejects the quest, just as an empty result does.
                        Diagnostics.LogError("Exception caught while executing query (type: {0}, expression: '{1}') for variable (name: '{2}') of quest {3}.", new object[]

                        {

                            questVariableDefinition.Query.GetType().ToString(),

                            questVariableDefinition.Query.ToString(),

                            evaluatedVariable.Name,

                            this.State.QuestDefinition.Name

                        });

                        Diagnostics.LogException(exception);

                        this.Engine.FlushTemporaryEnumerables();

                        return false;

                    }

                }

                else if (questVariableDefinition.IsEmpty)

                {

                    // IsEmpty stores the QuestVariable.Null marker instead of leaving Object null.
                    evaluatedVariable.Object = QuestVariable.Null;

                }

                else if (string.IsNullOrEmpty(questVariableDefinition.StringValue))

                {

                    // A literal definition yields its IntValue when it has no string, and its
                    // StringValue otherwise.
                    evaluatedVariable.Object = questVariableDefinition.IntValue;

                }

                else

                {

                    evaluatedVariable.Object = questVariableDefinition.StringValue;

                }

            }

            // SendToClient variables are gathered for the localization instructions below. Only
            // the other variables are registered here as named enumerables.
            if (questVariableDefinition.SendToClient)

            {

                clientVariables.Add(evaluatedVariable);

            }

            else

            {

                this.Engine.RegisterTemporaryEnumerable(evaluatedVariable.Name, new Engine.Enumerable(this.QueryQuestVariable));

            }

            // Globals are appended to globalVars and locals to vars. The caller later hands these
            // lists to Trigger.
            if (questVariableDefinition.IsGlobal)

            {

                globalVars.Add(evaluatedVariable);

            }

            else

            {

                vars.Add(evaluatedVariable);

            }

            // The callback fires only for the variable whose name matches participantsVarName, and
            // only when both the name and the callback are given.
            if (participantsVarName != null && participantsVarName == evaluatedVariable.Name && callback != null)

            {

                callback(evaluatedVariable);

            }

            this.State.QuestVariables.Add(evaluatedVariable);

        }

        // Client variables become localization instructions only when State.Participants is set. A
        // variable without a string value is logged and skipped; it does not fail the check.
        if (this.State.Participants != null)

        {

            for (int n = 0; n < clientVariables.Count; n++)

            {

                QuestVariable clientVariable = clientVariables[n];

                string stringValue = null;

                if (clientVariable.TryGetValue<string>(out stringValue))

                {

                    // Each localization update is addressed to every participant, by empire index.
                    int[] empireIndices = Enumerable.ToArray<int>(Enumerable.Select<Empire, int>(this.State.Participants, (Empire empire) => empire.Index));

                    pendingInstructions.Add(new QuestInstruction_UpdateLocalizationVariable(empireIndices, clientVariable.Name, stringValue));

                }

                else

                {

                    Quest.LogError("[Quests] in quest {0}, the variable {1} is either an invalid LocalizationVar, or has SendToClient=\"true\", but does not contain a string value.", new object[]

                    {

                        this.State.QuestDefinition.Name,

                        clientVariable.Name

                    });

                }

            }

        }

        this.Engine.FlushTemporaryEnumerables();

        return true;

    }







    /// <summary>
    /// Builds reward preview instructions for the quest and appends them to outQuestInstructions.
    /// It walks every step and collects rewards at three levels: the step, each objective set, and
    /// each objective outcome. Podium rewards are expanded into their individual items. Objective
    /// sets that have a dynamic preview key also get one generic placeholder reward. Nothing is
    /// added when the definition has no steps.
    /// </summary>
    private void GetStaticRewards(QuestDefinition questDefinition, List<QuestInstruction> outQuestInstructions, Empire[] empires)

    {

        if (questDefinition.Steps != null)

        {

            IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();

            global::Game.AssertNotNull(questManagementService);

            // One evaluator empire is chosen for all previews, so every participant sees rewards
            // valued for that one empire.
            Empire bestEmpireForRewardEvaluation = questManagementService.GetBestEmpireForRewardEvaluation(empires);

            for (int i = 0; i < questDefinition.Steps.Length; i++)

            {

                QuestStepDefinition questStepDefinition = questDefinition.Steps[i];

                global::Game.AssertNotNull(questStepDefinition);

                // Each step gets a fresh repository list that holds only the current state's
                // variable repository.
                List<QuestVariableRepository> variableRepositories = new List<QuestVariableRepository>();

                variableRepositories.Add(this.State.VariableRepository);

                if (questStepDefinition.Rewards != null)

                {

                    for (int j = 0; j < questStepDefinition.Rewards.Length; j++)

                    {

                        // Reward entries are treated as either single items or podium groups.
                        // Entries of any other type add nothing.
                        QuestRewardItemDefinition questRewardItemDefinition = questStepDefinition.Rewards[j] as QuestRewardItemDefinition;

                        if (questRewardItemDefinition != null)

                        {

                            // Step-level rewards pass no objective set, so their objective set
                            // index becomes -1 and dynamic rewards are not ignored.
                            QuestInstruction questInstruction = this.ProcessRewardForPreview(questDefinition, questRewardItemDefinition, questStepDefinition, variableRepositories, bestEmpireForRewardEvaluation, empires, null, false);

                            if (questInstruction != null)

                            {

                                outQuestInstructions.Add(questInstruction);

                            }

                        }

                        else

                        {

                            QuestPodiumRewardDefinition questPodiumRewardDefinition = questStepDefinition.Rewards[j] as QuestPodiumRewardDefinition;

                            if (questPodiumRewardDefinition != null)

                            {

                                for (int k = 0; k < questPodiumRewardDefinition.Rewards.Length; k++)

                                {

                                    QuestRewardItemDefinition stepPodiumItem = questPodiumRewardDefinition.Rewards[k];

                                    QuestInstruction stepPodiumInstruction = this.ProcessRewardForPreview(questDefinition, stepPodiumItem, questStepDefinition, variableRepositories, bestEmpireForRewardEvaluation, empires, null, false);

                                    if (stepPodiumInstruction != null)

                                    {

                                        outQuestInstructions.Add(stepPodiumInstruction);

                                    }

                                }

                            }

                        }

                    }

                }

                // Unlike Rewards and Outcomes, ObjectiveSets and Objectives are read without a
                // null guard, so the loops expect both arrays to be present.
                for (int l = 0; l < questStepDefinition.ObjectiveSets.Length; l++)

                {

                    QuestObjectiveSetDefinition questObjectiveSetDefinition = questStepDefinition.ObjectiveSets[l];

                    // When a set has a dynamic preview key, its item rewards are evaluated with
                    // dynamic rewards ignored. A single generic placeholder then stands in for
                    // them after the loops.
                    bool hasDynamicRewardPreview = !string.IsNullOrEmpty(questObjectiveSetDefinition.DynamicRewardPreviewLocalizationKey);

                    if (questObjectiveSetDefinition.Rewards != null)

                    {

                        for (int m = 0; m < questObjectiveSetDefinition.Rewards.Length; m++)

                        {

                            QuestRewardItemDefinition setRewardItem = questObjectiveSetDefinition.Rewards[m] as QuestRewardItemDefinition;

                            if (setRewardItem != null)

                            {

                                QuestInstruction setRewardInstruction = this.ProcessRewardForPreview(questDefinition, setRewardItem, questStepDefinition, variableRepositories, bestEmpireForRewardEvaluation, empires, questObjectiveSetDefinition, hasDynamicRewardPreview);

                                if (setRewardInstruction != null)

                                {

                                    outQuestInstructions.Add(setRewardInstruction);

                                }

                            }

                            else

                            {

                                QuestPodiumRewardDefinition setPodiumReward = questObjectiveSetDefinition.Rewards[m] as QuestPodiumRewardDefinition;

                                if (setPodiumReward != null)

                                {

                                    for (int n = 0; n < setPodiumReward.Rewards.Length; n++)

                                    {

                                        QuestRewardItemDefinition setPodiumItem = setPodiumReward.Rewards[n];

                                        QuestInstruction setPodiumInstruction = this.ProcessRewardForPreview(questDefinition, setPodiumItem, questStepDefinition, variableRepositories, bestEmpireForRewardEvaluation, empires, questObjectiveSetDefinition, hasDynamicRewardPreview);

                                        if (setPodiumInstruction != null)

                                        {

                                            outQuestInstructions.Add(setPodiumInstruction);

                                        }

                                    }

                                }

                            }

                        }

                    }

                    for (int objectiveIndex = 0; objectiveIndex < questObjectiveSetDefinition.Objectives.Length; objectiveIndex++)

                    {

                        QuestObjectiveDefinition questObjectiveDefinition = questObjectiveSetDefinition.Objectives[objectiveIndex];

                        if (questObjectiveDefinition.Outcomes != null)

                        {

                            for (int outcomeIndex = 0; outcomeIndex < questObjectiveDefinition.Outcomes.Length; outcomeIndex++)

                            {

                                QuestOutcomeDefinition questOutcomeDefinition = questObjectiveDefinition.Outcomes[outcomeIndex];

                                if (questOutcomeDefinition.Rewards != null)

                                {

                                    for (int rewardIndex = 0; rewardIndex < questOutcomeDefinition.Rewards.Length; rewardIndex++)

                                    {

                                        QuestRewardItemDefinition outcomeRewardItem = questOutcomeDefinition.Rewards[rewardIndex] as QuestRewardItemDefinition;

                                        if (outcomeRewardItem != null)

                                        {

                                            QuestInstruction outcomeRewardInstruction = this.ProcessRewardForPreview(questDefinition, outcomeRewardItem, questStepDefinition, variableRepositories, bestEmpireForRewardEvaluation, empires, questObjectiveSetDefinition, hasDynamicRewardPreview);

                                            if (outcomeRewardInstruction != null)

                                            {

                                                outQuestInstructions.Add(outcomeRewardInstruction);

                                            }

                                        }

                                        else

                                        {

                                            QuestPodiumRewardDefinition outcomePodiumReward = questOutcomeDefinition.Rewards[rewardIndex] as QuestPodiumRewardDefinition;

                                            if (outcomePodiumReward != null)

                                            {

                                                for (int podiumRewardIndex = 0; podiumRewardIndex < outcomePodiumReward.Rewards.Length; podiumRewardIndex++)

                                                {

                                                    QuestRewardItemDefinition outcomePodiumItem = outcomePodiumReward.Rewards[podiumRewardIndex];

                                                    QuestInstruction outcomePodiumInstruction = this.ProcessRewardForPreview(questDefinition, outcomePodiumItem, questStepDefinition, variableRepositories, bestEmpireForRewardEvaluation, empires, questObjectiveSetDefinition, hasDynamicRewardPreview);

                                                    if (outcomePodiumInstruction != null)

                                                    {

                                                        outQuestInstructions.Add(outcomePodiumInstruction);

                                                    }

                                                }

                                            }

                                        }

                                    }

                                }

                            }

                        }

                    }

                    // Adds the placeholder preview for a set with dynamic rewards, addressed to
                    // all given empires. It carries no droppables, only the set's localization
                    // key.
                    if (hasDynamicRewardPreview)

                    {

                        int[] empireIndices = new int[empires.Length];

                        for (int empireIndex = 0; empireIndex < empireIndices.Length; empireIndex++)

                        {

                            empireIndices[empireIndex] = empires[empireIndex].Index;

                        }

                        // Example: quest "Q", step "S" and objective set index 2 give the name
                        // "Q_S_ObjectiveSet#2GenericDynamicReward".
                        string dynamicRewardName = questDefinition.Name + "_" + questStepDefinition.Name + "_ObjectiveSet#" + questObjectiveSetDefinition.Index + "GenericDynamicReward";

                        outQuestInstructions.Add(new QuestInstruction_AddRewards(empireIndices, new QuestReward[]

                        {

                            new QuestReward(dynamicRewardName, questStepDefinition.Name, questObjectiveSetDefinition.Index, new IDroppable[0], QuestReward.State.Preview, questObjectiveSetDefinition.DynamicRewardPreviewLocalizationKey, string.Empty)

                        }));

                    }

                }

            }

        }

    }







    /// <summary>
    /// Evaluates one reward item in Preview state through the quest management service and wraps it
    /// in an AddRewards instruction addressed to every given empire. An objective set index of -1
    /// marks a step-level reward. Returns null when the service produces no reward, and callers
    /// skip null results.
    /// </summary>
    private QuestInstruction ProcessRewardForPreview(QuestDefinition questDefinition, QuestRewardItemDefinition rewardItemDefinition, QuestStepDefinition stepDefinition, List<QuestVariableRepository> variableRepositories, Empire defaultEvaluator, Empire[] empires, QuestObjectiveSetDefinition objectiveSetDefinition = null, bool ignoreDynamicRewards = false)

    {

        global::Game.AssertNotNull(rewardItemDefinition);

        global::Game.AssertNotNull(stepDefinition);

        IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();

        global::Game.AssertNotNull(questManagementService);

        int[] empireIndices = Enumerable.ToArray<int>(Enumerable.Select<Empire, int>(empires, (Empire empire) => empire.Index));

        int objectiveSetIndex = -1;

        if (objectiveSetDefinition != null)

        {

            objectiveSetIndex = objectiveSetDefinition.Index;

        }

        QuestReward questReward = questManagementService.EvaluateReward(questDefinition, stepDefinition.Name, objectiveSetIndex, rewardItemDefinition, variableRepositories, defaultEvaluator, QuestReward.State.Preview, ignoreDynamicRewards);

        if (questReward != null)

        {

            return new QuestInstruction_AddRewards(empireIndices, new QuestReward[]

            {

                questReward

            });

        }

        return null;

    }







    /// <summary>
    /// Turns a game event into a trigger attempt. An empire event limits candidates to that empire
    /// and makes it the initiator. Any other event offers quests to all living empires with no
    /// initiator. The event sits in the management state only for the duration of the trigger
    /// calls, so quest logic can read it there. The tag passed on is the event's type name.
    /// </summary>
    private void TryTriggerQuestsFromGameEvent(GameEvent gameEvent)

    {

        Empire[] empires = null;

        EmpireEvent empireEvent = gameEvent as EmpireEvent;

        Empire empire = null;

        if (empireEvent != null)

        {

            empire = (empireEvent.Empire as Empire);

            // An empire event whose empire is not an Empire triggers nothing.
            if (empire == null)

            {

                return;

            }

            empires = new Empire[]

            {

                empire

            };

        }

        else

        {

            empires = this.GetLivingEmpiresArray();

        }

        // With no candidate empires the method returns without rerolling eligibility or touching
        // the state.
        if (empires.Length > 0)

        {

            if (GameManager.Preferences.QuestVerboseMode)

            {

                Quest.Log("[Quests] Trying to trigger quests from {0}", new object[]

                {

                    gameEvent.GetType()

                });

            }

            // Subcategory eligibility is rerolled before every trigger attempt, so each event gets
            // fresh random draws.
            this.RefreshSubcategoriesEligibility();

            this.questManagementService.Target.State.GameEvent = gameEvent;

            // Type.ToString gives the namespace-qualified type name, so quest tags have to use
            // that full form.
            Tags tags = new Tags(new object[]

            {

                gameEvent.GetType().ToString()

            });

            this.questManagementService.Target.TryTriggerQuests(tags, empires, empire, null, null, false, false);

            this.questManagementService.Target.TryTriggerTutorials(tags, empire);

            // The event is cleared after both trigger calls, so it is not seen by later triggers
            // that do not come from an event.
            this.questManagementService.Target.State.GameEvent = null;

        }

    }







    /// <summary>
    /// Starts the quests named by a quest trigger's tags. Eliminated empires are removed from the
    /// context's participants, and for multi-empire contexts also from each team in place, so the
    /// trigger's own teams are changed. Tutorials are tried separately for each surviving
    /// participant. Quests are then tried once for the whole group, with no initiator. Nothing
    /// happens without a context or when no participant is left.
    /// </summary>
    private void ActivateQuestTrigger(QuestQuestTrigger questTrigger)

    {

        Empire[] participants = null;

        QuestTeam[] teams = null;

        if (questTrigger.Context != null)

        {

            participants = questTrigger.Context.Participants;

            if (participants != null)

            {

                // Copies the living participants into a new array, so the context's participant
                // array itself is not changed.
                List<Empire> livingParticipants = new List<Empire>();

                for (int i = 0; i < participants.Length; i++)

                {

                    if (!participants[i].HasBeenEliminated)

                    {

                        livingParticipants.Add(participants[i]);

                    }

                }

                participants = livingParticipants.ToArray();

            }

            else

            {

                // A context without participants is logged, and the trigger then does nothing,
                // because participants stays null.
                Quest.LogError("[Quests] Trying to trigger quests with tags {0} with no participants !", new object[]

                {

                    questTrigger.Tags

                });

            }

            QuestTriggeringContextMulti questTriggeringContextMulti = questTrigger.Context as QuestTriggeringContextMulti;

            if (questTriggeringContextMulti != null && questTriggeringContextMulti.Distribution != null && questTriggeringContextMulti.Distribution.Teams != null)

            {

                teams = questTriggeringContextMulti.Distribution.Teams;

                if (teams != null)

                {

                    for (int j = 0; j < teams.Length; j++)

                    {

                        teams[j].RemoveEliminatedEmpires();

                    }

                }

            }

        }

        if (participants != null && participants.Length > 0)

        {

            this.RefreshSubcategoriesEligibility();

            for (int k = 0; k < participants.Length; k++)

            {

                this.questManagementService.Target.TryTriggerTutorials(questTrigger.Tags, participants[k]);

            }

            this.questManagementService.Target.TryTriggerQuests(questTrigger.Tags, participants, null, null, teams, false, false);

        }

    }







    /// <summary>
    /// Starts one quest instance and returns its new instance ID. It creates and registers one
    /// Quest per participant and one shared QuestExecutable that holds the variables and pending
    /// instructions. It moves the executable to the first step, posts a begin order when a player
    /// controller exists, and queues the instance for execution. All array arguments must be
    /// non-null, and the definition must have at least one step.
    /// </summary>
    private ulong Trigger(Empire[] participants, Empire initiator, IGameEntity context, Empire[] inactiveParticipants, QuestDefinition questDefinition, QuestVariable[] questVariables, QuestVariable[] globalQuestVariables, QuestInstruction[] pendingInstructions, QuestTeam[] teams = null)

    {

        global::Game.AssertNotNull(participants);

        global::Game.AssertNotNull(inactiveParticipants);

        global::Game.AssertNotNull(questDefinition);

        global::Game.AssertNotNull(questVariables);

        global::Game.AssertNotNull(globalQuestVariables);

        global::Game.AssertNotNull(pendingInstructions);

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        global::Game.AssertNotNull(gameEntityRepositoryService);

        // Post-increment: when nextInstanceID is 7, this quest gets ID 7 and the next one gets 8.
        ulong result = this.nextInstanceID++;

        // Quests without a context entity carry GameEntityGUID.Zero as their context.
        GameEntityGUID contextGUID = GameEntityGUID.Zero;

        if (context != null)

        {

            contextGUID = context.GUID;

        }

        int turn = this.Game.Turn;

        StaticString questGuiName = questDefinition.Name;

        // The GUI name comes from the first override whose prerequisites pass against the current
        // State variables and targets. If none pass, the definition name is kept.
        if (questDefinition.QuestGuiElementOverrides != null)

        {

            for (int i = 0; i < questDefinition.QuestGuiElementOverrides.Length; i++)

            {

                QuestGuiElementOverrideDefinition questGuiElementOverrideDefinition = questDefinition.QuestGuiElementOverrides[i];

                if (this.questManagementService.Target.CheckQuestPrerequisites(questGuiElementOverrideDefinition.QuestPrerequisites, this.State.QuestVariables, this.State.Targets, questDefinition.Name))

                {

                    questGuiName = questGuiElementOverrideDefinition.Name;

                    break;

                }

            }

        }

        Quest[] questSlaves = new Quest[participants.Length];

        for (int j = 0; j < participants.Length; j++)

        {

            Empire empire = participants[j];

            global::Game.AssertNotNull(empire);

            if (GameManager.Preferences.QuestVerboseMode)

            {

                Quest.Log("[Quests] Triggering quest {0} for empire {1}", new object[]

                {

                    questDefinition.Name,

                    empire.Index

                });

            }

            // Each participant's empire stores every global variable, so later quests can find
            // them through that empire.
            for (int k = 0; k < globalQuestVariables.Length; k++)

            {

                this.State.AddGlobalVariable(empire.Index, globalQuestVariables[k]);

            }

            // Each participant gets its own Quest, with a new GUID, its empire index and the start
            // turn. All of them share the instance ID.
            GameEntityGUID guid = gameEntityRepositoryService.GenerateGUID();

            Quest quest = new Quest(guid, questDefinition, questGuiName, result, contextGUID);

            quest.EmpireIndex = empire.Index;

            quest.TurnWhenStarted = turn;

            IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();

            global::Game.AssertNotNull(questRepositoryService);

            questRepositoryService.Register(quest);

            questSlaves[j] = quest;

        }

        QuestExecutable questExecutable = new QuestExecutable(result, questDefinition, participants, initiator, context, inactiveParticipants, questSlaves, questVariables, globalQuestVariables, pendingInstructions, teams, 0uL);

        this.questManagementService.Target.Register(questExecutable);

        // Steps[0] is read without a length check, so a definition with no steps cannot be started
        // here.
        QuestStepDefinition questStepDefinition = questDefinition.Steps[0];

        questExecutable.ChangeStep(questStepDefinition.Name);

        // Without a player controller no order is posted, and the executable keeps its accumulated
        // instructions.
        if (this.PlayerController != null)

        {

            int[] empireIndices = new int[participants.Length];

            GameEntityGUID[] questSlaveGUIDs = new GameEntityGUID[participants.Length];

            for (int l = 0; l < participants.Length; l++)

            {

                empireIndices[l] = participants[l].Index;

                questSlaveGUIDs[l] = questSlaves[l].GUID;

            }

            // The begin order carries the instructions gathered on the executable, together with
            // the slave GUIDs in participant order. The instructions are cleared once the order is
            // posted.
            OrderBeginQuest order = new OrderBeginQuest(empireIndices, questSlaveGUIDs, questDefinition.Name, questGuiName, questExecutable.QuestInstanceID, questExecutable.Instructions, contextGUID, turn);

            this.PostOrder(order);

            questExecutable.ClearInstructions();

        }

        // The instance is only queued here. Execution happens later, for quests listed in
        // questsPendingExecution.
        this.questsPendingExecution.Add(questExecutable.QuestInstanceID);

        return result;

    }







    /// <summary>
    /// Routes a game event into the quest system. Events implementing IConditionalQuestEvent are
    /// ignored when NotifyQuests is false. For all others, three independent checks run: triggering
    /// new quests, refreshing localization, and executing linked quests. A single event can
    /// therefore start quests and also advance running ones.
    /// </summary>
    private void HandleEvent(GameEvent gameEvent)

    {

        IConditionalQuestEvent conditionalQuestEvent = gameEvent as IConditionalQuestEvent;

        if (conditionalQuestEvent == null || conditionalQuestEvent.NotifyQuests)

        {

            if (this.QuestTriggeringEvents.Contains(gameEvent.GetType()))

            {

                this.TryTriggerQuestsFromGameEvent(gameEvent);

            }

            EventLocalizedNameChanged eventLocalizedNameChanged = gameEvent as EventLocalizedNameChanged;

            if (eventLocalizedNameChanged != null)

            {

                // A localized-name change refreshes every running executable and posts its
                // resulting instructions straight away.
                foreach (QuestExecutable executable in this.questExecutables.Values)

                {

                    executable.UpdateLocalization(eventLocalizedNameChanged.LocalizedNameProvider);

                    this.questManagementService.Target.PostInstructions(executable);

                }

            }

            if (this.QuestLinkedEvents.Contains(gameEvent.GetType()))

            {

                // The running executables are copied into a new list, so ExecuteQuests does not
                // iterate the live dictionary values.
                List<QuestExecutable> executables = new List<QuestExecutable>(this.questExecutables.Values);

                this.ExecuteQuests(executables, gameEvent);

            }

        }

    }







    /// <summary>
    /// Sorts loaded definitions into the tables used for triggering. The first pass records every
    /// definition that another one names as its alternate version. The second pass skips those
    /// alternates and splits the rest into tutorials and quests grouped by subcategory. An
    /// alternate is reachable only through alternateQuests, not through the main tables.
    /// </summary>
    private void DiscriminateQuests()

    {

        foreach (QuestDefinition questDefinition in this.QuestDefinitions)

        {

            if (!StaticString.IsNullOrEmpty(questDefinition.AlternateVersion))

            {

                QuestDefinition alternateQuestDefinition;

                if (this.QuestDefinitions.TryGetValue(questDefinition.AlternateVersion, out alternateQuestDefinition))

                {

                    // The alternate is keyed by its own name, which is what the second pass looks
                    // up to skip it.
                    this.alternateQuests.Add(alternateQuestDefinition.Name, alternateQuestDefinition);

                }

                else

                {

                    Quest.LogError("[Quests] Quest {0} references quest {1} as an alternate version, but it does not exist !", new object[]

                    {

                        questDefinition.Name,

                        questDefinition.AlternateVersion

                    });

                }

            }

        }

        foreach (QuestDefinition definition in this.QuestDefinitions)

        {

            if (!this.alternateQuests.ContainsKey(definition.Name))

            {

                TutorialDefinition tutorialDefinition = definition as TutorialDefinition;

                if (tutorialDefinition != null)

                {

                    this.mainTutorials.Add(tutorialDefinition);

                }

                else

                {

                    // A null or empty subcategory is normalized to StaticString.Empty, so such
                    // quests share a single group.
                    StaticString subCategory = StaticString.Empty;

                    if (!StaticString.IsNullOrEmpty(definition.SubCategory))

                    {

                        subCategory = definition.SubCategory;

                    }

                    if (!this.mainQuestsBySubCategory.ContainsKey(subCategory))

                    {

                        this.mainQuestsBySubCategory.Add(subCategory, new List<QuestDefinition>());

                    }

                    this.mainQuestsBySubCategory[subCategory].Add(definition);

                }

            }

        }

        // The comparison is negated, which sorts tutorials by descending priority. For example,
        // priorities 1, 5 and 3 end up as 5, 3, 1.
        this.mainTutorials.Sort(delegate(TutorialDefinition a, TutorialDefinition b)

        {

            return -a.Priority.CompareTo(b.Priority);

        });

    }







    /// <summary>
    /// Adds an eligibility row for each quest subcategory that has none yet, sized to the major
    /// empire count and set to true throughout. Existing rows are left as they are, so calling it
    /// again keeps earlier values. The refresh below updates these rows and never adds any.
    /// </summary>
    private void BuildSubcategoriesEligibility()

    {

        foreach (StaticString subCategory in this.mainQuestsBySubCategory.Keys)

        {

            if (!this.subcategoriesEligibility.ContainsKey(subCategory))

            {

                bool[] eligibility = new bool[this.Game.MajorEmpiresCount];

                for (int i = 0; i < this.Game.MajorEmpiresCount; i++)

                {

                    eligibility[i] = true;

                }

                this.subcategoriesEligibility.Add(subCategory, eligibility);

            }

        }

    }







    /// <summary>
    /// Rerolls, for each subcategory row, whether each major empire may trigger quests from it.
    /// Subcategories with a probability definition take one random draw, shared by all major
    /// empires and compared with each empire's own probability. The others are reset to eligible
    /// for every major empire. Minor empires are never written.
    /// </summary>
    private void RefreshSubcategoriesEligibility()

    {

        if (GameManager.Preferences.QuestVerboseMode)

        {

            Quest.Log("[Trigger] Refresh subcategory eligilibity start", new object[0]);

        }

        // A fresh generator is seeded from the manager's seed sequence on each refresh.
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(this.GetNextRandomSeed());

        foreach (KeyValuePair<StaticString, bool[]> subCategoryEligibility in this.subcategoriesEligibility)

        {

            StaticString key = subCategoryEligibility.Key;

            if (this.QuestTriggeringProbabilityDefinitions.ContainsKey(key))

            {

                // The draw is divided by 10000. For example, a draw of 2500 gives 0.25.
                float randomValue = random.Next(0, 10001) / 10000f;

                for (int i = 0; i < this.Game.EmpiresCount; i++)

                {

                    Empire empire = this.Game.Empires[i];

                    if (empire is MajorEmpire)

                    {

                        // The probability table is indexed directly by key and empire index, so it
                        // must hold an entry for every subcategory that has a probability
                        // definition. Major empire indices must also fit within the eligibility
                        // arrays sized by MajorEmpiresCount.
                        float probability = this.subCategoryTriggeringProbabilities[key][empire.Index];

                        // Eligible when the draw does not exceed the empire's probability: 0.25
                        // passes for 0.3 but not for 0.2. A draw of exactly 0 is always
                        // ineligible, so a probability of 0 can never pass.
                        subCategoryEligibility.Value[empire.Index] = (randomValue <= probability && randomValue != 0f);

                        if (GameManager.Preferences.QuestVerboseMode)

                        {

                            Quest.Log("[Trigger] subcategory {0} for empire {1} : random is {2}, proba is {3}, so eligibility is {4}", new object[]

                            {

                                key,

                                empire,

                                randomValue,

                                probability,

                                subCategoryEligibility.Value[empire.Index]

                            });

                        }

                    }

                }

            }

            else

            {

                for (int j = 0; j < this.Game.EmpiresCount; j++)

                {

                    Empire candidateEmpire = this.Game.Empires[j];

                    if (candidateEmpire is MajorEmpire)

                    {

                        subCategoryEligibility.Value[candidateEmpire.Index] = true;

                    }

                }

            }

        }

        if (GameManager.Preferences.QuestVerboseMode)

        {

            Quest.Log("[Trigger] Refresh subcategory eligilibity end", new object[0]);

        }

    }

}
