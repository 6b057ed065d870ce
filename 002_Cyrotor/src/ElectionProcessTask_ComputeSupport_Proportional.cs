/*
 * Each representative whose politics matches a candidate's politics votes for that candidate.
 * Representatives who match no candidate are recorded with a null vote. A candidate's supporters
 * is its vote count, and its support is that count divided by all the votes cast here.
 */
using System.Collections;

using Cyrotor;

using UnityEngine;

/// <summary>
/// Computes the candidates propotional support based on the representative votes of this election.
/// </summary>
public class ElectionProcessTask_ComputeSupport_Proportional : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputeSupport_Proportional"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputeSupport_Proportional(ElectionProcessTaskDefinition taskDefinition)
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

		int numberOfVotingRepresentatives = 0;

		float[] supportPerCandidates = new float[candidatesCount];
		// The ContainsKey check lets a representative vote at most once. When two candidates share
		// a politics, the earlier candidate takes those votes. A representative who already had a
		// vote before this task keeps it and is not counted.
		for (int i = 0; i < candidatesCount; i++)
		{
			ElectionResult.CandidateData candidate = electionContext.ElectionResult.Candidates[i];

			foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
			{
				if (!electionContext.ElectionResult.RepresentativeVotes.ContainsKey(representative))
				{
					if (representative.Politics == candidate.Politics)
					{
						numberOfVotingRepresentatives++;
						supportPerCandidates[i]++;

						electionContext.ElectionResult.SetRepresentativeVote(representative, candidate.Politics);
					}
				}
			}
		}

		// Every representative not yet recorded gets a null vote, so each one ends up in
		// RepresentativeVotes.
		foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
		{
			if (!electionContext.ElectionResult.RepresentativeVotes.ContainsKey(representative))
			{
				electionContext.ElectionResult.SetRepresentativeVote(representative, null);
			}
		}

		for (int i = 0; i < candidatesCount; i++)
		{
			// The supporters value is set before the division below, so it is the raw head count.
			electionContext.ElectionResult.SetCandidateSupporters(i, Mathf.RoundToInt(supportPerCandidates[i]));

			// If nobody voted, each support stays 0 and no division by zero happens. Otherwise the
			// supports sum to 1. For example, 3 of 6 votes gives 0.5.
			if (numberOfVotingRepresentatives != 0)
			{
				supportPerCandidates[i] /= numberOfVotingRepresentatives;
			}

			electionContext.ElectionResult.SetCandidateSupport(i, supportPerCandidates[i]);
		}
	}
	#endregion
}
