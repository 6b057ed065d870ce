using System;
using System.Collections;

using Cyrotor;

/// <summary>
/// Computes the data about how senators candidates are displayed to users.
/// </summary>
public class ElectionProcessTask_ComputeVisual_Senators : ElectionProcessTask
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ElectionProcessTask_ComputeVisual_Senators"/> class.
	/// </summary>
	/// <param name="taskDefinition">
	/// The task definition.
	/// </param>
	public ElectionProcessTask_ComputeVisual_Senators(ElectionProcessTaskDefinition taskDefinition)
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

		for (int candidate = 0; candidate < electionContext.ElectionResult.CandidatesCount; candidate++)
		{
			// The name is built from the candidate index, for example "Senator#0".
			electionContext.ElectionResult.SetCharacterName(candidate, string.Format("Senator#{0}", candidate));
			// Every "Affinity" substring is removed, so "AffinityX" gives the GUI element
			// "SenatorDefaultX".
			string strippedAffinity = electionContext.ElectionResult.Candidates[candidate].Affinity.ToString().Replace("Affinity", string.Empty);
			electionContext.ElectionResult.SetGuiElementName(candidate, "SenatorDefault" + strippedAffinity);
		}
	}
	#endregion
}
