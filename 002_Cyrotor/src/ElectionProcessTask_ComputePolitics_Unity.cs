using System.Collections;

using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Computes the candidates data based on the representative votes of this election.
/// </summary>
public class ElectionProcessTask_ComputePolitics_Unity : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputePolitics_Unity"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputePolitics_Unity(ElectionProcessTaskDefinition taskDefinition)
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

		Senate senate = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
		// Politics map one-to-one onto candidates, so the counts must match exactly.
		if (senate.AvailablePolitics.Count != electionContext.ElectionResult.CandidatesCount)
		{
			electionContext.SetError();
			yield break;
		}

		for (int i = 0; i < electionContext.ElectionResult.CandidatesCount; i++)
		{
			// Candidate i takes AvailablePolitics[i], so the order of that list decides who gets
			// which politics.
			electionContext.ElectionResult.SetCandidatePolitics(i, senate.AvailablePolitics[i]);
		}
	}
	#endregion
}
