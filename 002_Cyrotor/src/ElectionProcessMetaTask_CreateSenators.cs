/*
 * Election task that, after its subtasks, sends the finished senate result as an
 * OrderApplySenateElectionResult through the active player controller. It then suspends until that
 * order's ticket is raised. The ticket is forwarded to the owning empire's Election, whose
 * OnTicketRaised moves the election to ProcessedSenateElections when the response is Ends.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class ElectionProcessMetaTask_CreateSenators : ElectionProcessMetaTask
{
    private bool applySenationElectionResultOrderProcessed;

    public ElectionProcessMetaTask_CreateSenators(ElectionProcessMetaTaskDefinition taskDefinition) : base(taskDefinition)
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
        Order order = new OrderApplySenateElectionResult(electionContext.Empire.Index, electionContext.ElectionResult);
        // Cleared before posting so that a flag left over from an earlier run cannot end the wait
        // early.
        this.applySenationElectionResultOrderProcessed = false;
        Ticket ticket;
        playerControllerRepository.ActivePlayerController.PostOrder(order, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
        while (!this.applySenationElectionResultOrderProcessed)
        {
            yield return null;
        }
        yield break;
    }

    private void OnTicketRaised(object sender, TicketRaisedEventArgs e)
    {
        OrderApplySenateElectionResult orderApplySenateElectionResult = e.Order as OrderApplySenateElectionResult;
        if (orderApplySenateElectionResult != null)
        {
            // Any ticket for this order type ends the wait, whatever its response;
            // Election.OnTicketRaised decides what the response means.
            this.applySenationElectionResultOrderProcessed = true;
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            Game.AssertNotNull(game);
            // The empire is looked up by the index carried in the order, not taken from the
            // election context.
            Empire empire = game.Empires[orderApplySenateElectionResult.EmpireIndex];
            DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
            Game.AssertNotNull(departmentOfDomesticAffairs);
            Game.AssertNotNull(departmentOfDomesticAffairs.Election);
            departmentOfDomesticAffairs.Election.OnTicketRaised(sender, e);
        }
        else
        {
            // For any other order type the flag stays false, so Execute keeps waiting.
            Game.LogError("[Network] expecting an OrderApplySenateElectionResult, got {0} instead", new object[]
            {
                e.Order
            });
        }
    }
}
