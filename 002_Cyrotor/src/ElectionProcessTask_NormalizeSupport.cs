/*
 * Scales each candidate's support so that all supports sum to 1, by dividing each one by their
 * total. When the total is zero, including when there are no candidates, it sets
 * ScoreNormalizeFailed instead and leaves the supports unchanged.
 */
using System;
using System.Collections;

using Cyrotor;

public class ElectionProcessTask_NormalizeSupport : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_NormalizeSupport"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_NormalizeSupport(ElectionProcessTaskDefinition taskDefinition)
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

		float overallSupport = 0.0f;
		for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
		{
			overallSupport += electionContext.ElectionResult.Candidates[i].Support;
		}

		// float.Epsilon is the smallest positive float, so in practice only a zero total triggers
		// this, for example when positive and negative supports cancel out.
		if (Math.Abs(overallSupport) < float.Epsilon)
		{
			electionContext.ElectionResult.ScoreNormalizeFailed = true;
			yield break;
		}

		for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
		{
			// For example, supports of 2 and 6 give a total of 8 and become 0.25 and 0.75.
			electionContext.ElectionResult.SetCandidateSupport(i, electionContext.ElectionResult.Candidates[i].Support / overallSupport);
		}
	}
	#endregion
}
