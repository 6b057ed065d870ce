/*
 * Election task that, after its subtasks, posts an OrderUpdateSenateElectionResult with the
 * current result through the active player controller.
 */
using System.Collections;
using Cyrotor.Unity.Framework;

public class ElectionProcessMetaTask_UpdateSenators : ElectionProcessMetaTask
{
    public ElectionProcessMetaTask_UpdateSenators(ElectionProcessMetaTaskDefinition taskDefinition) : base(taskDefinition)
    {
    }

    public override IEnumerator Execute(ElectionProcess electionContext)
    {
        yield return base.Execute(electionContext);
        if (!electionContext.Succeed)
        {
            yield break;
        }
        IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
        Order order = new OrderUpdateSenateElectionResult(electionContext.Empire.Index, electionContext.ElectionResult);
        // No ticket handler is given and nothing waits for this order, so the next task starts
        // right away.
        playerControllerRepository.ActivePlayerController.PostOrder(order);
        yield break;
    }
}
