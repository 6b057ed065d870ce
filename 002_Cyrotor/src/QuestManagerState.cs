/*
 * Holds the per-quest context used while building and running a quest. This includes participants,
 * initiator, team, context entity, triggering event, named targets and the quest variables. It
 * also keeps a separate variable repository per empire index for global variables, which can be
 * added, updated in place by name, or read back.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestManagerState
{
	public Empire[] Participants { get; set; }

	public Empire Initiator { get; set; }

	public Empire[] Team { get; set; }

	public IGameEntity Context { get; set; }

	public Cyrotor.Unity.Event.GameEvent GameEvent { get; set; }

	/// <summary>
	/// Keyed by target name. Because it is a Dictionary, adding a name that is already present
	/// throws.
	/// </summary>
	public Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> Targets;

	public Dictionary<int, QuestVariableRepository> GlobalQuestVariables { get; set; }

	public QuestDefinition QuestDefinition { get; set; }

	public QuestVariableRepository VariableRepository { get; set; }

	public bool CheckLockedTargets { get; set; }

	public List<QuestVariable> QuestVariables
	{
		get
		{
			// Reads through VariableRepository, which the constructor always creates.
			return this.VariableRepository.QuestVariables;
		}
	}

	public QuestManagerState()
	{
		this.Targets = new Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>>();
		this.GlobalQuestVariables = new Dictionary<int, QuestVariableRepository>();
		this.VariableRepository = new QuestVariableRepository();
	}

	public void AddTargets(StaticString name, IEnumerable<SimulationObjectWrapper> targets)
	{
		this.Targets.Add(name, targets);
	}

	public void AddTargets(StaticString name, SimulationObjectWrapper targets)
	{
		// Wraps a single target in a one-element array, so every entry is an enumerable.
		this.Targets.Add(name, new SimulationObjectWrapper[] { targets });
	}

	/// <summary>
	/// A new variable is always stored as a fresh QuestVariable that shares the same Object. If the
	/// name already exists for that empire, only its Object is replaced, so there is at most one
	/// entry per name.
	/// </summary>
	public void AddGlobalVariable(int empireIndex, QuestVariable questVariable)
	{
		Quest.Log("[Quests] Adding global quest variable: {0} = {1} for empire {2}", new object[] { questVariable.Name, questVariable.Object, empireIndex });
		if (!this.GlobalQuestVariables.ContainsKey(empireIndex))
		{
			this.GlobalQuestVariables.Add(empireIndex, new QuestVariableRepository());
			this.GlobalQuestVariables[empireIndex].QuestVariables.Add(new QuestVariable(questVariable.Name, questVariable.Object));
		}
		else
		{
			QuestVariable variable = this.GlobalQuestVariables[empireIndex].QuestVariables.FirstOrDefault((QuestVariable var) => var.Name == questVariable.Name);
			if (variable != null)
			{
				variable.Object = questVariable.Object;
			}
			else
			{
				this.GlobalQuestVariables[empireIndex].QuestVariables.Add(new QuestVariable(questVariable.Name, questVariable.Object));
			}
		}
	}

	public void AddGlobalVariable(int empireIndex, string variableName, object value)
	{
		AddGlobalVariable(empireIndex, new QuestVariable(variableName, value));
	}

	public List<QuestVariable> GetGlobalVariablesForEmpire(int empireIndex)
	{
		// Asking for an unknown empire creates an empty repository. The returned list is live, so
		// additions to it persist in the state.
		if (this.GlobalQuestVariables.ContainsKey(empireIndex))
		{
			return this.GlobalQuestVariables[empireIndex].QuestVariables;
		}
		this.GlobalQuestVariables.Add(empireIndex, new QuestVariableRepository());
		return this.GlobalQuestVariables[empireIndex].QuestVariables;
	}

	public QuestVariable RetrieveGlobalVariable(int empireIndex, string varName)
	{
		// Unlike GetGlobalVariablesForEmpire, this returns null for an unknown empire instead of
		// creating an entry.
		if (!this.GlobalQuestVariables.ContainsKey(empireIndex))
		{
			return null;
		}
		return this.GlobalQuestVariables[empireIndex].GetVariableByName(varName);
	}
}
