/*
 * Adds up, over every council owner and each of its populations, each candidate politics' active
 * score multiplied by the population count. The totals are set as the candidates' support without
 * normalizing. Unlike the majority survey, every politics keeps its own weighted share rather than
 * a council's winner taking the whole council score.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;

public class ElectionProcessTask_ComputeSupport_WeightedSurvey : ElectionProcessTask
{
	public ElectionProcessTask_ComputeSupport_WeightedSurvey(ElectionProcessTaskDefinition taskDefinition)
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

		// Dictionary.Add throws if two candidates share a politics.
		Dictionary<PoliticsDefinition, float> scorePerPolitics = new Dictionary<PoliticsDefinition, float>(electionContext.ElectionResult.CandidatesCount);
		for (int candidate = 0; candidate < electionContext.ElectionResult.CandidatesCount; candidate++)
		{
			scorePerPolitics.Add(electionContext.ElectionResult.Candidates[candidate].Politics, 0);
		}

		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>();
		foreach (ICouncilOwner councilOwner in departmentOfDomesticAffairs.CouncilOwners)
		{
			foreach (KeyValuePair<StaticString, Population> universeObjectPopulations in councilOwner.PopulationsByAffinity)
			{
				// The cast throws if a council owner holds a population that is not a
				// PopulationStarSystem.
				PopulationStarSystem starSystemPopulation = (PopulationStarSystem)universeObjectPopulations.Value;

				for (int i = 0; i < starSystemPopulation.ActivePolitics.Count; i++)
				{
					PopulationActivePolitics politicsData = starSystemPopulation.ActivePolitics[i];
					// Active politics that no candidate holds are ignored.
					if (scorePerPolitics.ContainsKey(politicsData.Politics))
					{
						// For example, a population of 10 scoring 0.2 and a population of 5
						// scoring 0.6 add 2 + 3 = 5.
						scorePerPolitics[politicsData.Politics] += politicsData.Score * starSystemPopulation.Count;
					}
				}
			}
		}

		for (int candidate = 0; candidate < electionContext.ElectionResult.CandidatesCount; candidate++)
		{
			electionContext.ElectionResult.SetCandidateSupport(candidate, scorePerPolitics[electionContext.ElectionResult.Candidates[candidate].Politics]);
		}
	}
	#endregion
}
