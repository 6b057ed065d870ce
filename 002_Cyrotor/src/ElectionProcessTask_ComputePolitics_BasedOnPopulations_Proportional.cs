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
/// The selection is done with the proportionality rule, the more the politics has proportional support, the more it is selected as a selectable politics.
/// </summary>
public class ElectionProcessTask_ComputePolitics_BasedOnPopulations_Proportional : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputePolitics_BasedOnPopulations_Proportional"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputePolitics_BasedOnPopulations_Proportional(ElectionProcessTaskDefinition taskDefinition)
		: base(taskDefinition)
	{
	}

	#region Public methods
	/// <inheritdoc cref="ElectionProcessTask.Execute"/>
	public override IEnumerator Execute(ElectionProcess electionContext)
	{
		yield return base.Execute(electionContext);
		if (electionContext.Succeed == false)
		{
			yield break;
		}

		int candidatesCount = electionContext.ElectionResult.CandidatesCount;
		if (candidatesCount == 0)
		{
			yield break;
		}

		IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
		PoliticsDefinition[] politics = politicsDatabase.GetValues();
		List<KeyValuePair<PoliticsDefinition, float>> sortedPoliticsSupport = new List<KeyValuePair<PoliticsDefinition, float>>(politics.Length);
		float totalPoliticsSupport = 0f;
		for (int i = 0; i < politics.Length; i++)
		{
			float overallPoliticsSupport = 0f;

			foreach (Population population in electionContext.PopulationOwnerContext.PopulationsByAffinity.Values)
			{
				if (population is PopulationStarSystem)
				{
					PopulationStarSystem starSystemPopulation = (population as PopulationStarSystem);
					overallPoliticsSupport += starSystemPopulation.GetPoliticsScore(politics[i]) * starSystemPopulation.Count;
				}
			}

			// don't consider irrelevant politics.
			if (Mathf.Abs(overallPoliticsSupport) <= Mathf.Epsilon)
			{
				continue;
			}

			overallPoliticsSupport = overallPoliticsSupport / electionContext.PopulationOwnerContext.PopulationCount;
			// The sum of the kept averages is the denominator for each politics' proportion below.
			totalPoliticsSupport += overallPoliticsSupport;
			sortedPoliticsSupport.Add(new KeyValuePair<PoliticsDefinition, float>(politics[i], overallPoliticsSupport));
		}

		if (sortedPoliticsSupport.Count == 0)
		{
			electionContext.SetError();
			yield break;
		}

		sortedPoliticsSupport.Sort((KeyValuePair<PoliticsDefinition, float> left, KeyValuePair<PoliticsDefinition, float> right) =>
			-1 * left.Value.CompareTo(right.Value));

		int politicsCurrentIndex = 0;
		int nextCandidateToUpdateIndex = 0;
		int remainingCandidatesCount = candidatesCount;

		// Fill all of the positions with the most-supported politics
		while (remainingCandidatesCount > 0 && politicsCurrentIndex < sortedPoliticsSupport.Count)
		{
			KeyValuePair<PoliticsDefinition, float> politicsSupport = sortedPoliticsSupport[politicsCurrentIndex];
			float thisPoliticsProportion = politicsSupport.Value / totalPoliticsSupport;
			// With 5 candidates and proportions of 0.6 and 0.4, this gives 3 seats and 2 seats.
			int thisPoliticsCount = Mathf.RoundToInt(candidatesCount * thisPoliticsProportion);

			// we must always ensure that the most supported politics is represented by at least one member.
			thisPoliticsCount = Mathf.Min(Mathf.Max(1, thisPoliticsCount), remainingCandidatesCount);
			// The clamp gives every politics reached in this loop at least one seat, even when its
			// rounded share is 0. It never assigns more than the seats left, so later politics can
			// end up with none.
			remainingCandidatesCount -= thisPoliticsCount;

			while (thisPoliticsCount > 0)
			{
				// Seats are filled in candidate index order, in descending order of support.
				electionContext.ElectionResult.SetCandidatePolitics(nextCandidateToUpdateIndex, politicsSupport.Key);

				--thisPoliticsCount;
				nextCandidateToUpdateIndex++;
			}

			++politicsCurrentIndex;
		}

		// Fill the remaining positions with the most supported politics
		while (remainingCandidatesCount > 0)
		{
			// Seats left over after rounding go to the top politics. For example, 7 candidates and
			// three politics at 1/3 each get 2 seats each, and the 7th seat goes to index 0.
			KeyValuePair<PoliticsDefinition, float> politicsSupport = sortedPoliticsSupport[0];
			while (remainingCandidatesCount > 0)
			{
				electionContext.ElectionResult.SetCandidatePolitics(nextCandidateToUpdateIndex, politicsSupport.Key);

				--remainingCandidatesCount;
				nextCandidateToUpdateIndex++;
			}
		}

		#region DEBUG
		StringBuilder output = new StringBuilder(electionContext.Empire.Name + "\n");

		foreach (ElectionResult.CandidateData candidate in electionContext.ElectionResult.Candidates)
		{
			output.AppendFormat("{0} {1}\n", candidate.Affinity, candidate.Politics.Name);
		}

		Game.Log("[SenateV2] (Proportional) " + output);
		#endregion
	}
	#endregion
}
