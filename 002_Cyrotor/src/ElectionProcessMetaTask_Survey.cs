/*
 * Election task that, after its subtasks, announces the current ElectionResult as an
 * EventElectionSurvey and records it in the senate's LastSurveySnapshot.
 */
using System.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class ElectionProcessMetaTask_Survey : ElectionProcessMetaTask
{
    public ElectionProcessMetaTask_Survey(ElectionProcessMetaTaskDefinition taskDefinition) : base(taskDefinition)
    {
    }

    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        IEventService eventService = Services.GetService<IEventService>();
        eventService.Notify(new EventElectionSurvey(electionContext.Empire, electionContext.ElectionResult));
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = electionContext.Empire.GetAgency<DepartmentOfDomesticAffairs>();
        Game.AssertNotNull(departmentOfDomesticAffairs);
        // The snapshot reflects the result as it stands at this point in the task list, before any
        // later task changes it.
        departmentOfDomesticAffairs.Senate.LastSurveySnapshot.ParseElectionResult(electionContext.ElectionResult);
        yield break;
    }
}
