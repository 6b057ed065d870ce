/*
 * Sets the election's candidate count by evaluating a formula read from the runtime registry
 * against the election's simulation context, rounding the result to the nearest integer. The
 * formula is tokenized into reverse Polish notation on first use. It is kept, together with its
 * interpreter context, in static fields that every instance shares, and each evaluation holds a
 * lock on that context. A parse or evaluation exception is logged and yields 0, which resets the
 * candidate count to zero.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ElectionProcessTask_ComputeCandidatesCount_Representative : ElectionProcessTask
{
    private static object[] representativesCountFormulaTokens;

    private static InterpreterContext representativesCountInterpreterContext;

    public ElectionProcessTask_ComputeCandidatesCount_Representative(ElectionProcessTaskDefinition taskDefinition)
        : base(taskDefinition)
    {
    }

    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);

        if (!electionContext.Succeed)
        {
            yield break;
        }

        // Mathf.RoundToInt turns a formula result such as 3.6 into 4 candidates.
        int candidatesCount = Mathf.RoundToInt(ComputePoliticsScoreByPopulation((SimulationObject)electionContext.SimulationContext));
        electionContext.ElectionResult.ResetCandidatesCount(candidatesCount);
    }

    private static float ComputePoliticsScoreByPopulation(SimulationObject contextSimulationObject)
    {
        // Only the first call reads and parses the formula; the context is created before parsing,
        // so a parse failure is not retried on later calls.
        if(representativesCountInterpreterContext == null)
        {
            representativesCountInterpreterContext = new InterpreterContext();
            string formula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfDomesticAffairs/ElectionTaskFormulae/ComputeCandidatesCount_Representative");

            try
            {
                representativesCountFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
            }
            catch (Exception e)
            {
                Diagnostics.LogError("An exception has been raised while parsing the ComputeCandidatesCount_Representative formula : {0}", e.ToString());
            }
        }

        // The shared context is filled and evaluated under one lock, so the registered simulation
        // object belongs to the evaluation that reads it.
        lock(representativesCountInterpreterContext)
        {
            representativesCountInterpreterContext.Register(InterpreterContext.ContextName, contextSimulationObject);
            try
            {
                return (float) Interpreter.Execute(representativesCountFormulaTokens, representativesCountInterpreterContext);
            }
            catch(Exception e)
            {
                Diagnostics.LogError("An exception has been raised while executing the ComputeCandidatesCount_Representative formula : {0}", e.ToString());
            }

            // Reached only when evaluation threw an exception.
            return 0f;
        }
    }
}
