/*
 * For each council owner, sums the population-weighted scores of the candidates' politics across
 * its populations, then gives that council's whole summed score to the one politics that scored
 * highest there. The accumulated totals become the candidates' support. scorePerPolitics holds the
 * set of candidate politics and their running totals across all councils, while
 * scorePerPoliticsOnSystem is rebuilt for each council. Support is left unnormalized.
 */
using System.Collections;
using System.Collections.Generic;

using Cyrotor;

public class ElectionProcessTask_ComputeSupport_MajoritySurvey : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputeSupport_MajoritySurvey"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputeSupport_MajoritySurvey(ElectionProcessTaskDefinition taskDefinition)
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

		// Dictionary.Add throws if two candidates share a politics, so the candidates' politics
		// must be distinct.
		Dictionary<PoliticsDefinition, float> scorePerPolitics = new Dictionary<PoliticsDefinition, float>(electionContext.ElectionResult.CandidatesCount);
		Dictionary<PoliticsDefinition, float> scorePerPoliticsOnSystem = new Dictionary<PoliticsDefinition, float>();

		for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
		{
			scorePerPolitics.Add(electionContext.ElectionResult.Candidates[i].Politics, 0);
			scorePerPoliticsOnSystem.Add(electionContext.ElectionResult.Candidates[i].Politics, 0);
		}

		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>();
		Game.AssertNotNull(departmentOfDomesticAffairs);

		foreach (ICouncilOwner councilOwner in departmentOfDomesticAffairs.CouncilOwners)
		{
			float councilScore = 0.0f;
			float bestPoliticsScore = 0.0f;
			PoliticsDefinition bestPoliticsDefinition = null;
			// The per-council table is cleared and reseeded with zeros so that each council starts
			// fresh and every candidate politics has a key for the += below.
			scorePerPoliticsOnSystem.Clear();

			for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
			{
				scorePerPoliticsOnSystem.Add(electionContext.ElectionResult.Candidates[i].Politics, 0.0f);
			}

			foreach (KeyValuePair<StaticString, Population> universeObjectPopulations in councilOwner.PopulationsByAffinity)
			{
				// The cast throws InvalidCastException if a council owner holds any population
				// that is not a PopulationStarSystem.
				PopulationStarSystem starSystemPopulation = (PopulationStarSystem)universeObjectPopulations.Value;

				for (int i = 0; i < starSystemPopulation.ActivePolitics.Count; i++)
				{
					PopulationActivePolitics politicsData = starSystemPopulation.ActivePolitics[i];
					// Active politics that no candidate holds are skipped.
					if (scorePerPolitics.ContainsKey(politicsData.Politics))
					{
						// For example, a score of 0.5 on a population of 4 adds 2.
						scorePerPoliticsOnSystem[politicsData.Politics] += politicsData.Score * starSystemPopulation.Count;
					}
				}
			}
			foreach (KeyValuePair<PoliticsDefinition, float> kvp in scorePerPoliticsOnSystem)
			{
				// The council score sums every candidate politics in this council, not just the
				// winner's.
				councilScore += kvp.Value;

				// The strict comparison keeps the first politics met in enumeration order when
				// scores tie. A council whose scores are all zero or negative picks no winner.
				if (kvp.Value > bestPoliticsScore && scorePerPolitics.ContainsKey(kvp.Key))
				{
					bestPoliticsScore = kvp.Value;
					bestPoliticsDefinition = kvp.Key;
				}
			}

			if (bestPoliticsDefinition != null)
			{
				// For example, council scores A=2 and B=3 give B 5 and give A nothing from this
				// council.
				scorePerPolitics[bestPoliticsDefinition] += councilScore;
			}
		}

		for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
		{
			electionContext.ElectionResult.SetCandidateSupport(i, scorePerPolitics[electionContext.ElectionResult.Candidates[i].Politics]);
		}
	}
	#endregion
}
