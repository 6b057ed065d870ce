/*
 * Runs an election as a sequence of tasks built from an ElectionProcessDefinition.
 * StartElectionProcess stores the contexts and providers the tasks read, swaps in a fresh
 * ElectionResult, and executes each task's coroutine in order. It stops as soon as a task calls
 * SetError. After a full run, EndElectionProcess drops the context references, while
 * ElectionResult stays readable until the next run, an overwrite or Dispose.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class ElectionProcess : IDisposable
{
    private bool disposed;

    public ElectionProcess(ElectionProcessDefinition electionProcessDefinition)
    {
        this.ElectionProcessDefinition = electionProcessDefinition;
        // Tasks are built once here and reused by every later StartElectionProcess call.
        this.BuildElectionProcessTasks();
    }

    public ElectionProcessDefinition ElectionProcessDefinition { get; private set; }

    public ElectionProcessTask[] ElectionProcessTasks { get; set; }

    public Empire Empire { get; private set; }

    public Election Election { get; private set; }

    public IPopulationOwner<Population> PopulationOwnerContext { get; private set; }

    public IRepresentativesOwner RepresentativesOwnerContext { get; private set; }

    public SimulationObjectWrapper SimulationContext { get; private set; }

    public IElectionResultInterpreter ElectionResultInterpreter { get; private set; }

    public IRandomSeedProvider RandomSeedProvider { get; private set; }

    public IMaxElectionCandidateProvider MaxCandidateProvider { get; private set; }

    public IElectionActionProvider ElectionActionProvider { get; private set; }

    public ElectionResult ElectionResult { get; private set; }

    /// <summary>
    /// Reset to true at the start of each run; only SetError clears it.
    /// </summary>
    public bool Succeed { get; private set; }

    public void SetError()
    {
        this.Succeed = false;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public void OverwriteElectionResult(ElectionResult electionResult)
    {
        this.ElectionResult = electionResult;
    }

    public IEnumerator StartElectionProcess(Election election, SimulationObjectWrapper simulationContext, Empire empire, IPopulationOwner<Population> populationOwnerContext, IRepresentativesOwner representativesOwnerContext, IElectionResultInterpreter electionResultInterpreter, IMaxElectionCandidateProvider maxElectionCandidateProvider, IRandomSeedProvider randomSeedProvider, IElectionActionProvider electionActionProvider)
    {
        this.Succeed = true;
        this.Election = election;
        this.SimulationContext = simulationContext;
        this.Empire = empire;
        this.PopulationOwnerContext = populationOwnerContext;
        this.RepresentativesOwnerContext = representativesOwnerContext;
        this.ElectionResultInterpreter = electionResultInterpreter;
        this.MaxCandidateProvider = maxElectionCandidateProvider;
        this.RandomSeedProvider = randomSeedProvider;
        this.ElectionActionProvider = electionActionProvider;
        // Because the old result is disposed here, a caller that needs a result beyond the next
        // run must clone it first, as Election does for councils.
        if (this.ElectionResult != null)
        {
            this.ElectionResult.Dispose();
            this.ElectionResult = null;
        }
        this.ElectionResult = new ElectionResult();
        int taskIndex = 0;
        while (taskIndex < this.ElectionProcessTasks.Length)
        {
            ElectionProcessTask currentTask = this.ElectionProcessTasks[taskIndex];
            yield return currentTask.Execute(this);
            // A failed task ends the run before EndElectionProcess, so the context references
            // remain set.
            if (!this.Succeed)
            {
                yield break;
            }
            taskIndex++;
        }
        this.EndElectionProcess();
        yield break;
    }

    public float ComputeDeterministicRatio()
    {
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.Empire.GetAgency<DepartmentOfDomesticAffairs>();
        // Example: a senate ratio of 0.3 gives 0.7. An action modifier of 0.5 then makes 1.2,
        // which is clamped to 1, and a modifier of -0.9 makes -0.2, which is clamped to 0. Without
        // a selected action no clamping happens.
        float deterministicRatio = 1f - departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.CandidateElectionDeterministicRatio);
        if (this.ElectionActionProvider.ElectionActionInfo.SelectedAction != null)
        {
            deterministicRatio += this.ElectionActionProvider.ElectionActionInfo.SelectedAction.DeterministicRatioModifier;
            if (deterministicRatio < 0f || deterministicRatio > 1f)
            {
                deterministicRatio = ((deterministicRatio >= 0f) ? 1f : 0f);
                Data.LogWarning("candidatesRatioToProcess out of bounds [0,1]. Variable clamped to " + deterministicRatio, new object[0]);
            }
        }
        return deterministicRatio;
    }

    private void EndElectionProcess()
    {
        // Election, RandomSeedProvider, MaxCandidateProvider, ElectionActionProvider and
        // ElectionResult are not cleared here.
        this.SimulationContext = null;
        this.Empire = null;
        this.PopulationOwnerContext = null;
        this.RepresentativesOwnerContext = null;
        this.ElectionResultInterpreter = null;
    }

    private void BuildElectionProcessTasks()
    {
        // One slot per task reference. A slot stays null if its reference resolves to no
        // definition or the definition cannot build its task.
        this.ElectionProcessTasks = new ElectionProcessTask[this.ElectionProcessDefinition.TaskReferences.Length];
        for (int i = 0; i < this.ElectionProcessTasks.Length; i++)
        {
            ElectionProcessTaskDefinition definition = null;
            XmlNamedReference.GetInstanceFromXmlReference<ElectionProcessTaskDefinition>(this.ElectionProcessDefinition.TaskReferences[i], ref definition);
            if (definition != null)
            {
                this.ElectionProcessTasks[i] = definition.BuildElectionProcessTask();
            }
        }
    }

    private void Dispose(bool disposing)
    {
        if (!this.disposed && disposing)
        {
            this.SimulationContext = null;
            this.Empire = null;
            this.PopulationOwnerContext = null;
            this.RepresentativesOwnerContext = null;
            this.ElectionResultInterpreter = null;
            for (int i = 0; i < this.ElectionProcessTasks.Length; i++)
            {
                this.ElectionProcessTasks[i].Dispose();
            }
            this.ElectionProcessTasks = null;
            if (this.ElectionResult != null)
            {
                this.ElectionResult.Dispose();
                this.ElectionResult = null;
            }
        }
    }
}
