/*
 * Gives a support of 1 to each candidate whose politics equals the politics selected in the
 * election action info and 0 to every other candidate. It then records every representative's vote
 * as that selected politics. Nothing happens when the base task failed or there are no candidates.
 */
using System.Collections;

using Cyrotor;

public class ElectionProcessTask_ComputeSupport_Majority_BasedOnSelectedPolitics : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputeSupport_Majority_BasedOnSelectedPolitics"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputeSupport_Majority_BasedOnSelectedPolitics(ElectionProcessTaskDefinition taskDefinition)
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

		ElectionActionInfo actionInfo = electionContext.ElectionActionProvider.ElectionActionInfo;
		Game.AssertNotNull(actionInfo.SelectedPolitics);

		for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
		{
			// If several candidates share the selected politics, each gets 1. If none matches, all
			// get 0.
			float score = (electionContext.ElectionResult.Candidates[i].Politics == actionInfo.SelectedPolitics) ? 1.0f : 0.0f;
			electionContext.ElectionResult.SetCandidateSupport(i, score);
		}

		// Each vote uses the selected politics, whatever politics the representative holds.
		foreach (Representative representative in electionContext.RepresentativesOwnerContext.Representatives)
		{
			electionContext.ElectionResult.SetRepresentativeVote(representative, actionInfo.SelectedPolitics);
		}
	}
	#endregion
}
