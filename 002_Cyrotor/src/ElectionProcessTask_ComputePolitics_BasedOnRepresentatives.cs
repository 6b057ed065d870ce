/*
 * Counts how many representatives in the representatives owner context hold each politics, turns
 * each count into a share of all representatives, and gives the candidates those politics from the
 * largest share down. It runs only when the base task succeeded and there is at least one
 * candidate, and it sets an error when fewer politics are represented than there are candidates.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;

public class ElectionProcessTask_ComputePolitics_BasedOnRepresentatives : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputePolitics_BasedOnRepresentatives"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputePolitics_BasedOnRepresentatives(ElectionProcessTaskDefinition taskDefinition)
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
		else if (electionContext.ElectionResult.CandidatesCount == 0)
		{
			yield break;
		}

		int numberOfRepresentatives = 0;
		// Maps each politics to its representative count. The first representative seen with a
		// politics adds the key with 1, and later ones increment it.
		Dictionary<PoliticsDefinition, int> politicsRepresentativeSupport = new Dictionary<PoliticsDefinition, int>();
		foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
		{
			numberOfRepresentatives++;

			if (!politicsRepresentativeSupport.ContainsKey(representative.Politics))
			{
				politicsRepresentativeSupport.Add(representative.Politics, 1);
			}
			else
			{
				politicsRepresentativeSupport[representative.Politics]++;
			}
		}

		List<KeyValuePair<PoliticsDefinition, float>> politicsSortedSupport = new List<KeyValuePair<PoliticsDefinition, float>>();
		foreach (KeyValuePair<PoliticsDefinition, int> p in politicsRepresentativeSupport)
		{
			// The float cast keeps the division from being an integer division. For example, 3 of
			// 8 representatives gives 0.375 rather than 0.
			politicsSortedSupport.Add(new KeyValuePair<PoliticsDefinition, float>(p.Key, p.Value / (float)numberOfRepresentatives));
		}

		// Sorts by descending share. List.Sort is not stable, so politics with equal shares may
		// come out in any order.
		politicsSortedSupport.Sort((KeyValuePair<PoliticsDefinition, float> a, KeyValuePair<PoliticsDefinition, float> b) =>
			{
				return b.Value.CompareTo(a.Value);
			});

		// The loop below indexes the sorted list by candidate index. With 3 candidates and only 2
		// represented politics it would run out of range, so the election fails here instead.
		if (electionContext.ElectionResult.CandidatesCount > politicsSortedSupport.Count)
		{
			Diagnostics.LogError("There is more candidates than represented politics.");
			electionContext.SetError();
			yield break;
		}

		for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
		{
			// Candidate 0 gets the most represented politics, candidate 1 the next, and so on.
			electionContext.ElectionResult.SetCandidatePolitics(i, politicsSortedSupport[i].Key);
		}
	}
	#endregion
}
