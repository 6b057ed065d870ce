/*
 * Sets the election's candidate count to the number of politics the empire's senate has available,
 * unless the election has already failed.
 */
using System.Collections;

public class ElectionProcessTask_ComputeCandidatesCount_Politics : ElectionProcessTask
{
	public ElectionProcessTask_ComputeCandidatesCount_Politics(ElectionProcessTaskDefinition taskDefinition)
		: base(taskDefinition)
	{
	}

	public override IEnumerator Execute(ElectionProcess electionContext)
	{
		yield return base.Execute(electionContext);

		if (!electionContext.Succeed)
		{
			yield break;
		}

		Senate senate = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
		electionContext.ElectionResult.ResetCandidatesCount(senate.AvailablePolitics.Count);
	}
}
