/*
 * Decides whether an empire is a party to at least a given number of diplomatic contracts in a
 * chosen state. The count can be limited to contracts that also involve certain target empires,
 * and to contracts that carry a term with a given definition name. Initialize must run before
 * Execute: it binds each input argument to its quest variable, and Execute reads those bound
 * values. Execute then queries the contract repository service and counts the contracts that pass
 * every filter. SerializeElements writes and reads the four input arguments but not ContractState.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class QuestExecutionTreeCondition_DiplomaticContracts : QuestExecutionTreeCondition
{
    public QuestExecutionTreeCondition_DiplomaticContracts()
    {
    }

    /// <summary>
    /// Compared for equality with each contract's State. A contract in any other state is not
    /// counted.
    /// </summary>
    [XmlAttribute(AttributeName = "ContractState")]
    public DiplomaticContractState ContractState { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TargetEmpires")]
    [DefaultValue(null)]
    public QuestInputArgument TargetEmpires { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SpecificTerm")]
    [DefaultValue(null)]
    public QuestInputArgument SpecificTerm { get; set; }

    /// <summary>
    /// Rebuilds each argument from its VarName together with the quest variable stored under that
    /// name. Empire and MinimumAmount must both bind. TargetEmpires and SpecificTerm are checked
    /// only when present, and any failed binding makes initialization return false.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
        if (this.TargetEmpires != null)
        {
            this.TargetEmpires = new QuestInputArgument(this.TargetEmpires.VarName, context.RetrieveQuestVariableByName(this.TargetEmpires.VarName));
            if (!this.TargetEmpires.IsValid)
            {
                return false;
            }
        }
        if (this.SpecificTerm != null)
        {
            this.SpecificTerm = new QuestInputArgument(this.SpecificTerm.VarName, context.RetrieveQuestVariableByName(this.SpecificTerm.VarName));
            if (!this.SpecificTerm.IsValid)
            {
                return false;
            }
        }
        return this.Empire.IsValid && this.MinimumAmount.IsValid;
    }

    /// <summary>
    /// Each result is assigned back, so the same calls serve for both writing and reading. The
    /// optional arguments go through the serializer even when they are null.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.TargetEmpires = serializer.SerializeElement<QuestInputArgument>("TargetEmpires", this.TargetEmpires);
        this.SpecificTerm = serializer.SerializeElement<QuestInputArgument>("SpecificTerm", this.SpecificTerm);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        // On an unreadable empire, the node logs the quest name and node type and fails. No
        // counting is attempted.
        if (!this.Empire.TryGetValue<Empire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        // ageny is only checked for presence and is not used afterwards. Without it, the node
        // fails instead of counting zero contracts.
        DepartmentOfForeignAffairs ageny;
        if ((ageny = empire.GetAgency<DepartmentOfForeignAffairs>()) == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire (no DepartmentOfForeignAffairs) !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }

        int amount;
        // MinimumAmount is the threshold for the final comparison. If it cannot be read as an int,
        // the node fails before any contract is looked at.
        if (!this.MinimumAmount.TryGetValue<int>(out amount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmount !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        // Stays null when no targets are given, which turns the target filter off below. It is
        // copied to an array so the per-contract Array.Exists check works on a fixed list.
        Empire[] targetEmpires = null;
        if (this.TargetEmpires != null)
        {
            IEnumerable<Empire> targets = null;
            if (!this.TargetEmpires.TryGetEnumerableValue<Empire>(out targets))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid TargetEmpires !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Failure;
            }
            targetEmpires = targets.ToArray<Empire>();
        }
        string specificTerm = null;
        // specificTerm stays null when SpecificTerm is absent. The term filter below is gated on
        // the property, not on this string.
        if (this.SpecificTerm != null && !this.SpecificTerm.TryGetValue<string>(out specificTerm))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid SpecificTerm !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }

        var diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
        Game.AssertNotNull(diplomaticContractRepositoryService);
        // Only contracts in which the empire proposes or receives are considered, so contracts
        // between two other empires never reach the counter.
        var contracts = diplomaticContractRepositoryService.FindAll((contract) => contract.EmpireWhichProposes == empire || contract.EmpireWhichReceives == empire).ToArray();
        int counter = 0;
        for (int i = 0; i < contracts.Length; i++)
        {
            DiplomaticContract contract = contracts[i];
            // With targets, a contract is kept only if one of its two sides is a target. If the
            // empire itself is listed as a target, every contract from the repository query passes
            // this check.
            if (targetEmpires != null && !Array.Exists(targetEmpires, (target) =>
            {
                return contract.EmpireWhichProposes == target || contract.EmpireWhichReceives == target;
            }))
            {
                continue;
            }
            // The state check runs after the target check. A contract must pass both to reach the
            // term filter.
            if (contract.State != this.ContractState)
            {
                continue;
            }
            // Scans each option's terms until it finds one whose definition name equals
            // specificTerm. The !found conditions stop both loops at the first hit, and a contract
            // with no options or no terms is skipped.
            if (this.SpecificTerm != null)
            {
                bool found = false;
                for (int j = 0; j < contract.Options.Count && !found; j++)
                {
                    DiplomaticOption option = contract.Options[j];
                    for (int k = 0; k < option.Terms.Count && !found; k++)
                    {
                        DiplomaticTerm term = option.Terms[k];
                        if (term.Definition.Name == (StaticString)specificTerm)
                        {
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    continue;
                }
            }
            counter++;
        }

        // Example: with MinimumAmount 3 and two matching contracts, the result is Failure. A
        // minimum of 0 or less succeeds even when no contract matches.
        if (counter < amount)
        {
            return QuestExecutionState.Failure;
        }
        return QuestExecutionState.Success;
    }
}
