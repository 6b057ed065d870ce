/*
 * Runs only the base task's Execute. It reads and changes nothing in the election context itself.
 */
using System.Collections;
using Cyrotor;

public class ElectionProcessTask_Debug_ShowTextReport : ElectionProcessTask
{
	public ElectionProcessTask_Debug_ShowTextReport(ElectionProcessTaskDefinition taskDefinition)
		: base(taskDefinition)
	{
	}

	#region Public methods
	/// <inheritdoc cref="ElectionProcessTask.Execute"/>
	public override IEnumerator Execute(ElectionProcess electionContext)
	{
		yield return base.Execute(electionContext);
	}
	#endregion
}
