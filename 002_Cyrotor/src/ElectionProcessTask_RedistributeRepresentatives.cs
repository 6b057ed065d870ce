/*
 * For each eliminated candidate, finds the remaining candidate whose politics is nearest on the
 * left and the one nearest on the right. Representatives holding the eliminated politics have
 * their votes moved to the nearer one, or split between both on a tie, and each move is recorded
 * as a vote redirection. Current support is then saved as transitional support. Finally, the votes
 * for each remaining candidate are recounted to set its supporters and its share of support.
 */
using System.Collections;
using System.Collections.Generic;

using Cyrotor;

using UnityEngine;

/// <summary>
/// Redistributes the outcast representatives based on the politics relations.
/// </summary>
public class ElectionProcessTask_RedistributeRepresentatives : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_RedistributeRepresentatives"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_RedistributeRepresentatives(ElectionProcessTaskDefinition taskDefinition)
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

		for (int i = 0; i < electionContext.ElectionResult.EliminatedCandidates.Count; i++)
		{
			ElectionResult.CandidateData eliminatedCandidate = electionContext.ElectionResult.EliminatedCandidates[i];

			// Starting at int.MaxValue means a candidate is picked only if its distance is below
			// that. The strict comparison keeps the first candidate found when distances tie.
			int candidateDistanceToLeft = int.MaxValue;
			ElectionResult.CandidateData nearestCandidateOnLeft = null;
			for (int j = 0; j < electionContext.ElectionResult.Candidates.Count; j++)
			{
				ElectionResult.CandidateData candidate = electionContext.ElectionResult.Candidates[j];
				int distance = eliminatedCandidate.Politics.GetRelatedPoliticsDistance(candidate.Politics, PoliticalRelation.Left);
				if (distance < candidateDistanceToLeft)
				{
					candidateDistanceToLeft = distance;
					nearestCandidateOnLeft = candidate;
				}
			}

			int candidateDistanceToRight = int.MaxValue;
			ElectionResult.CandidateData nearestCandidateOnRight = null;
			for (int j = 0; j < electionContext.ElectionResult.Candidates.Count; j++)
			{
				ElectionResult.CandidateData candidate = electionContext.ElectionResult.Candidates[j];
				int distance = eliminatedCandidate.Politics.GetRelatedPoliticsDistance(candidate.Politics, PoliticalRelation.Right);
				if (distance < candidateDistanceToRight)
				{
					candidateDistanceToRight = distance;
					nearestCandidateOnRight = candidate;
				}
			}

			Game.AssertNotNull(nearestCandidateOnLeft);
			Game.AssertNotNull(nearestCandidateOnRight);

			// On a tie, matching representatives alternate between the two sides, starting with
			// the left. For example, 5 representatives split 3 left and 2 right. Both redirections
			// are recorded for each of them.
			if (candidateDistanceToLeft == candidateDistanceToRight)
			{
				bool redirectToLeft = true;
				foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
				{
					if (representative.Politics == eliminatedCandidate.Politics)
					{
						electionContext.ElectionResult.SetRepresentativeVote(representative, (redirectToLeft ? nearestCandidateOnLeft : nearestCandidateOnRight).Politics);
						electionContext.ElectionResult.AddVoteRedirection(representative.Politics, nearestCandidateOnLeft.Politics);
						electionContext.ElectionResult.AddVoteRedirection(representative.Politics, nearestCandidateOnRight.Politics);
						redirectToLeft = !redirectToLeft;
					}
				}
			}
			else if (candidateDistanceToLeft < candidateDistanceToRight)
			{
				// The left side is strictly nearer, so every matching representative's vote goes
				// to the left candidate.
				foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
				{
					if (representative.Politics == eliminatedCandidate.Politics)
					{
						electionContext.ElectionResult.SetRepresentativeVote(representative, nearestCandidateOnLeft.Politics);
						electionContext.ElectionResult.AddVoteRedirection(representative.Politics, nearestCandidateOnLeft.Politics);
					}
				}
			}
			else if (candidateDistanceToLeft > candidateDistanceToRight)
			{
				// The right side is strictly nearer, so every matching representative's vote goes
				// to the right candidate.
				foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
				{
					if (representative.Politics == eliminatedCandidate.Politics)
					{
						electionContext.ElectionResult.SetRepresentativeVote(representative, nearestCandidateOnRight.Politics);
						electionContext.ElectionResult.AddVoteRedirection(representative.Politics, nearestCandidateOnRight.Politics);
					}
				}
			}
		}

		// Copies each candidate's current support into transitional support before the recount
		// below overwrites it, so that both values remain on the result.
		for (int i = 0; i < candidatesCount; i++)
		{
			electionContext.ElectionResult.SetCandidateTransitionalSupport(i, electionContext.ElectionResult.Candidates[i].Support);
		}

		// Now, ensure we recompute all representative votes only for remaining candidates
		int numberOfVotingRepresentatives = 0;
		// The recount goes over every recorded vote, so null votes and votes for politics no
		// remaining candidate holds are not counted. Representatives redirected above now count
		// for their new candidate.
		float[] supportPerCandidates = new float[candidatesCount];
		for (int i = 0; i < candidatesCount; i++)
		{
			foreach (KeyValuePair<Representative, PoliticsDefinition> keyvaluepair in electionContext.ElectionResult.RepresentativeVotes)
			{
				ElectionResult.CandidateData candidate = electionContext.ElectionResult.Candidates[i];
				if (keyvaluepair.Value == candidate.Politics)
				{
					numberOfVotingRepresentatives++;
					supportPerCandidates[i]++;
				}
			}
		}

		for (int i = 0; i < candidatesCount; i++)
		{
			// The supporters value is the raw count, set before the division.
			electionContext.ElectionResult.SetCandidateSupporters(i, Mathf.RoundToInt(supportPerCandidates[i]));

			// If no votes matched, each support stays 0 rather than dividing by zero. Otherwise,
			// for example, 4 of 10 counted votes gives 0.4.
			if (numberOfVotingRepresentatives != 0)
			{
				supportPerCandidates[i] /= numberOfVotingRepresentatives;
			}

			electionContext.ElectionResult.SetCandidateSupport(i, supportPerCandidates[i]);
		}
	}
	#endregion
}
