using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

using UnityEngine;

/// <summary>
/// Computes the candidates politics score based on the total politics support of each population.
/// The selection is done with the majority rule, the only one politics to be choosen is the one which has the most proportional support.
/// </summary>
public class ElectionProcessTask_ComputePolitics_BasedOnPopulations_Majority : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputePolitics_BasedOnPopulations_Majority"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputePolitics_BasedOnPopulations_Majority(ElectionProcessTaskDefinition taskDefinition)
		: base(taskDefinition)
	{
	}

	#region Public methods
	/// <inheritdoc cref="ElectionProcessTask.Execute"/>
	public override IEnumerator Execute(ElectionProcess electionContext)
	{
		// The base step runs first, and its outcome in Succeed decides whether this step does
		// anything.
		yield return base.Execute(electionContext);
		if (electionContext.Succeed == false)
		{
			yield break;
		}
		else if (electionContext.ElectionResult.CandidatesCount == 0)
		{
			yield break;
		}

		IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
		PoliticsDefinition[] politics = politicsDatabase.GetValues();
		List<KeyValuePair<PoliticsDefinition, float>> sortedPoliticsSupport = new List<KeyValuePair<PoliticsDefinition, float>>(politics.Length);
		for (int i = 0; i < politics.Length; i++)
		{
			float overallPoliticsSupport = 0f;

			foreach (Population population in electionContext.PopulationOwnerContext.PopulationsByAffinity.Values)
			{
				if (population is PopulationStarSystem)
				{
					PopulationStarSystem starSystemPopulation = (population as PopulationStarSystem);
					// Each population's score is weighted by its Count, so large populations count
					// for more: a score of 0.5 on a population of 10 adds 5.
					overallPoliticsSupport += starSystemPopulation.GetPoliticsScore(politics[i]) * starSystemPopulation.Count;
				}
			}

			// don't consider irrelevant politics.
			if (Mathf.Abs(overallPoliticsSupport) <= Mathf.Epsilon)
			{
				continue;
			}

			// Dividing by the owner's PopulationCount turns the weighted sum into average support
			// per head.
			overallPoliticsSupport = overallPoliticsSupport / electionContext.PopulationOwnerContext.PopulationCount;
			sortedPoliticsSupport.Add(new KeyValuePair<PoliticsDefinition, float>(politics[i], overallPoliticsSupport));
		}

		// No politics has non-zero support, so there is nothing to choose from and the election
		// fails.
		if (sortedPoliticsSupport.Count == 0)
		{
			electionContext.SetError();
			yield break;
		}

		// Sorts in descending order of support, so index 0 holds the strongest politics.
		sortedPoliticsSupport.Sort((KeyValuePair<PoliticsDefinition, float> left, KeyValuePair<PoliticsDefinition, float> right) =>
			-1 * left.Value.CompareTo(right.Value));

		PoliticsDefinition mostSupportedPolitics = sortedPoliticsSupport[0].Key;

		// Under the majority rule every candidate gets the same single politics.
		for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
		{
			electionContext.ElectionResult.SetCandidatePolitics(i, mostSupportedPolitics);
		}

		#region DEBUG
		// This runs only after every candidate has a politics, so Politics.Name can be read.
		StringBuilder output = new StringBuilder(electionContext.Empire.Name + "\n");

		foreach (ElectionResult.CandidateData candidate in electionContext.ElectionResult.Candidates)
		{
			output.AppendFormat("{0} {1}\n", candidate.Affinity, candidate.Politics.Name);
		}

		Game.Log("[SenateV2] (Majority) " + output);
		#endregion
	}
	#endregion
}
