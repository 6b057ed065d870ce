/*
 * Drives one empire's election as a coroutine. Run walks through the ElectionProcessingState
 * values in order: it chooses an election action, runs each council's ElectionProcess, runs the
 * senate's, has population desires computed, and then waits for acknowledgement. Each stage sets a
 * Processing state and then polls until the matching Processed state is set, either by
 * OnTicketRaised when a posted order's ticket ends or from outside through ChangeState or the
 * public property. Mode decides whether the action is picked in a modal window or automatically,
 * and whether acknowledgement is automatic. The Election owns both ElectionProcess instances and
 * disposes them when they are replaced or when it is disposed.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public class Election : IDisposable, IElectionActionProvider
{
    private bool disposed;

    private Election.ElectionProcessingState currentElectionProcessingState;

    /// <summary>
    /// One process object is reused for every council in turn. Each run replaces its
    /// ElectionResult, so a result must be cloned before the next council runs.
    /// </summary>
    private ElectionProcess councilElectionProcess;

    private ElectionProcess senateElectionProcess;

    /// <summary>
    /// Used only to post the council results order, so SetPlayerController must be called before
    /// Run reaches the council stage whenever any council produces a result.
    /// </summary>
    private PlayerController playerController;

    /// <summary>
    /// Non-null only while the interactive selection window is open and hooked; both window
    /// callbacks unhook it and clear it.
    /// </summary>
    private ElectionModalWindow electionModalWindow;

    public DepartmentOfDomesticAffairs DepartmentOfDomesticAffairs { get; private set; }

    /// <summary>
    /// Set when the player validates a choice in the window. ElectionProcess reads it through
    /// IElectionActionProvider in ComputeDeterministicRatio.
    /// </summary>
    public ElectionActionInfo ElectionActionInfo { get; set; }

    /// <summary>
    /// One-shot override for automatic selection: SelectNextElectionAction uses it and then clears
    /// it.
    /// </summary>
    public ElectionActionInfo NextElectionActionInfo { get; set; }

    public Election.ElectionProcessingState CurrentElectionProcessingState
    {
        get
        {
            return this.currentElectionProcessingState;
        }
        set
        {
            this.currentElectionProcessingState = value;
        }
    }

    public Election.ElectionMode Mode { get; private set; }

    private Empire Empire { get; set; }

    private Senate Senate { get; set; }

    public Election(DepartmentOfDomesticAffairs departmentOfDomesticAffairs)
    {
        this.DepartmentOfDomesticAffairs = departmentOfDomesticAffairs;
        this.Senate = departmentOfDomesticAffairs.Senate;
        this.Empire = (Empire)departmentOfDomesticAffairs.Empire;
        // New elections start interactive; ChangeMode, or closing the selection window, switches
        // them to headless.
        this.Mode = Election.ElectionMode.Interactive;
    }

    public Election(DepartmentOfDomesticAffairs departmentOfDomesticAffairs, ElectionProcess councilElectionProcess, ElectionProcess senateElectionProcess) : this(departmentOfDomesticAffairs)
    {
        this.councilElectionProcess = councilElectionProcess;
        this.senateElectionProcess = senateElectionProcess;
    }

    public void ChangeState(Election.ElectionProcessingState newState)
    {
        this.CurrentElectionProcessingState = newState;
    }

    public void ChangeMode(Election.ElectionMode mode)
    {
        this.Mode = mode;
    }

    public void SetPlayerController(PlayerController playerController)
    {
        if (playerController == null)
        {
            throw new NullReferenceException("playerController");
        }
        this.playerController = playerController;
    }

    public void SetElectionProcesses(ElectionProcess councilElectionProcess, ElectionProcess senateElectionProcess)
    {
        // Old processes are disposed before being replaced, so the caller hands over ownership of
        // the new ones and must not keep using a process it replaced.
        if (this.councilElectionProcess != null)
        {
            this.councilElectionProcess.Dispose();
        }
        this.councilElectionProcess = councilElectionProcess;
        if (this.senateElectionProcess != null)
        {
            this.senateElectionProcess.Dispose();
        }
        this.senateElectionProcess = senateElectionProcess;
    }

    public void OverwriteSenateElectionResult(ElectionResult result)
    {
        // Replaces the result that Run later passes to NotifyElectionComplete; a senate process
        // must already be set.
        this.senateElectionProcess.OverwriteElectionResult(result);
    }

    public IEnumerator Run()
    {
        this.CurrentElectionProcessingState = Election.ElectionProcessingState.Idle;
        yield return this.SelectElectionAction();
        // OnTicketRaised does not handle the OrderApplyElectionAction ticket, so
        // SelectedElectionAction has to arrive through ChangeState or the property setter.
        while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.SelectedElectionAction)
        {
            yield return null;
        }
        // This stage ends in ProcessedCouncilElections. It is set directly when no council
        // produced a result, or by OnTicketRaised when the council results order ends.
        yield return this.StartCouncilsElectionProcess();
        while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.ProcessedCouncilElections)
        {
            yield return null;
        }
        // ProcessedSenateElections arrives through ElectionProcessMetaTask_CreateSenators, which
        // forwards its OrderApplySenateElectionResult ticket to this Election's OnTicketRaised.
        yield return this.StartSenateElectionProcess();
        while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.ProcessedSenateElections)
        {
            yield return null;
        }
        this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessingPopulationDesires;
        DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
        agency.ComputePopulationsDesires();
        // Nothing in this class sets ProcessedPopulationDesires, so Run stays here until it is set
        // from outside.
        while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.ProcessedPopulationDesires)
        {
            yield return null;
        }
        // Done is set before the notification, so listeners see the final state. The senate result
        // is still readable because EndElectionProcess clears only context references.
        this.CurrentElectionProcessingState = Election.ElectionProcessingState.Done;
        this.DepartmentOfDomesticAffairs.NotifyElectionComplete(this.senateElectionProcess.ElectionResult);
        yield return this.WaitUntilAcknowledged();
        yield break;
    }

    private IEnumerator WaitUntilAcknowledged()
    {
        do
        {
            switch (this.Mode)
            {
                case Election.ElectionMode.Interactive:
                    // Do not acknowledge automatically
                    break;
                case Election.ElectionMode.Headless:
                case Election.ElectionMode.HeadlessAI:
                    // Automatically acknowledge
                    this.CurrentElectionProcessingState = Election.ElectionProcessingState.Acknowledged;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(this.Mode.ToString());
            }
            // In headless modes the state was just set, so the loop exits without yielding. In
            // interactive mode it yields until Acknowledged is set from outside.
            if (this.CurrentElectionProcessingState != Election.ElectionProcessingState.Acknowledged)
            {
                yield return null;
            }
        }
        while (this.CurrentElectionProcessingState != Election.ElectionProcessingState.Acknowledged);
        yield break;
    }

    public IEnumerator StartSenateElectionProcess()
    {
        this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessingSenateElections;
        DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
        // With no senate process the coroutine ends while the state is still
        // ProcessingSenateElections.
        if (this.senateElectionProcess == null)
        {
            yield break;
        }
        // In parameter order: the Empire serves as both simulation context and empire, the
        // interior department as population owner, and the Senate as representatives owner, result
        // interpreter, candidate-count provider and seed provider. This Election is the action
        // provider.
        yield return this.senateElectionProcess.StartElectionProcess(this, this.Empire, this.Empire, departmentOfTheInterior, this.Senate, this.Senate, this.Senate, this.Senate, this);
        yield break;
    }

    public void OnTicketRaised(object sender, TicketRaisedEventArgs e)
    {
        // Only the council and senate result orders move the state. Processed is an intermediate
        // response and is ignored, Ends completes the stage, and any other response throws.
        // Tickets for other orders pass through without effect.
        if (e.Order is OrderApplyCouncilsElectionResult)
        {
            switch (e.Result)
            {
                case PostOrderResponse.Processed:
                    break;
                case PostOrderResponse.Ends:
                    this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessedCouncilElections;
                    break;
                case PostOrderResponse.Abort:
                case PostOrderResponse.None:
                case PostOrderResponse.Pending:
                case PostOrderResponse.Wait:
                    throw new NotSupportedException(e.Result.ToString());
                default:
                    throw new ArgumentOutOfRangeException(e.Result.ToString());
            }
        }
        else if (e.Order is OrderApplySenateElectionResult)
        {
            switch (e.Result)
            {
                case PostOrderResponse.Processed:
                    break;
                case PostOrderResponse.Ends:
                    this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessedSenateElections;
                    break;
                case PostOrderResponse.Abort:
                case PostOrderResponse.None:
                case PostOrderResponse.Pending:
                case PostOrderResponse.Wait:
                    throw new NotSupportedException(e.Result.ToString());
                default:
                    throw new ArgumentOutOfRangeException(e.Result.ToString());
            }
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public IEnumerator StartCouncilsElectionProcess()
    {
        this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessingCouncilElections;
        System.Collections.Generic.List<OrderApplyCouncilsElectionResult.CouncilElectionResult> electionResults = new System.Collections.Generic.List<OrderApplyCouncilsElectionResult.CouncilElectionResult>();
        // Frozen councils hold no election and lose their representatives. Every other council
        // runs its election to completion before the loop moves on.
        foreach (Council council in this.DepartmentOfDomesticAffairs.Councils)
        {
            if (!council.IsFrozen())
            {
                ElectionResult result = this.StartCouncilElectionProcess(council);
                if (result != null)
                {
                    electionResults.Add(new OrderApplyCouncilsElectionResult.CouncilElectionResult(council.Owner.GUID, result));
                }

                // Yielding after each council that holds an election spreads the work over several
                // resumptions.
                yield return null;
            }
            else
            {
                council.representatives.Clear();
            }
        }

        // All results go out in a single order. With none to send, the stage completes at once,
        // because no ticket would arrive.
        if (electionResults.Count > 0)
        {
            Order order = new OrderApplyCouncilsElectionResult(this.Empire.Index, electionResults);
            Ticket ticket;
            this.playerController.PostOrder(order, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
            // Ticket Ends will change state
        }
        else
        {
            this.CurrentElectionProcessingState = Election.ElectionProcessingState.ProcessedCouncilElections;
        }
        yield break;
    }

    private IEnumerator SelectElectionAction()
    {
        this.CurrentElectionProcessingState = Election.ElectionProcessingState.SelectingElectionAction;
        switch (this.Mode)
        {
            case Election.ElectionMode.Interactive:
                // The window is fetched, shown and hooked for closing. ShowElectionPanel later
                // calls SelectElectionAction_OnValidate when the player confirms.
                this.electionModalWindow = Gui.GuiService.GetWindow<ElectionModalWindow>(true);
                Gui.AssertNotNull(this.electionModalWindow);
                Gui.GuiService.ShowWindow(this.electionModalWindow, false);
                this.electionModalWindow.OnClose += this.ElectionScreen_OnClose;
                this.electionModalWindow.ShowElectionPanel(typeof(ElectionBeforePanel), 0, new ElectionModalWindow.ElectionGuiReadyHandler(this.SelectElectionAction_OnValidate), new object[0]);
                break;
            case Election.ElectionMode.Headless:
                // Headless modes post the stored or default action at once, without any UI.
                this.SelectNextElectionAction();
                break;
            case Election.ElectionMode.HeadlessAI:
                this.SelectNextElectionAction();
                break;
            default:
                throw new ArgumentOutOfRangeException(this.Mode.ToString());
        }
        yield break;
    }

    private void ElectionScreen_OnClose()
    {
        // Closing the window without validating falls back to automatic selection. The switch to
        // Headless also makes WaitUntilAcknowledged acknowledge by itself.
        this.ChangeMode(Election.ElectionMode.Headless);
        if (this.electionModalWindow != null)
        {
            this.electionModalWindow.OnClose -= this.ElectionScreen_OnClose;
            this.electionModalWindow = null;
        }
        this.SelectNextElectionAction();
    }

    private void SelectElectionAction_OnValidate(params object[] args)
    {
        // Unhooking OnClose first means a later close of the window cannot post a second action
        // order.
        if (this.electionModalWindow != null)
        {
            this.electionModalWindow.OnClose -= this.ElectionScreen_OnClose;
            this.electionModalWindow = null;
        }
        ElectionActionDefinition electionActionDefinition = null;
        // args[0] may carry the chosen action and args[1] the chosen politics. A missing or
        // wrongly typed entry falls back to the default action or to the senate's main politics.
        if (args.Length >= 1 && args[0] is ElectionActionDefinition)
        {
            electionActionDefinition = (ElectionActionDefinition)args[0];
        }
        else
        {
            electionActionDefinition = this.GetDefaultAction();
        }
        PoliticsDefinition politicsDefinition = null;
        if (args.Length >= 2 && args[1] is PoliticsDefinition)
        {
            politicsDefinition = (PoliticsDefinition)args[1];
        }
        else
        {
            politicsDefinition = this.Senate.MainPolitics;
            Game.LogWarning("[Elect] {1}: Using default politics '{0}'", new object[]
            {
                politicsDefinition.Name,
                this.Empire.Name
            });
        }
        Game.Log("[Elect] {2}: Selected action '{0}' on '{1}'.", new object[]
        {
            electionActionDefinition,
            politicsDefinition,
            this.Empire.Name
        });
        this.ElectionActionInfo = new ElectionActionInfo(electionActionDefinition, politicsDefinition);
        Order order = new OrderApplyElectionAction(this.Empire.Index, electionActionDefinition.Name, (!(politicsDefinition != null)) ? Cyrotor.StaticString.Empty : politicsDefinition.Name);
        Ticket ticket;
        this.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
    }

    private ElectionActionDefinition GetDefaultAction()
    {
        ElectionActionDefinition electionActionDefinition = null;
        // Takes the first definition, in database enumeration order, that lies outside
        // ReadOnlyDefaultCategory and whose Prerequisite-tagged prerequisites hold for the Senate.
        // The assert requires at least one such definition to exist.
        IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>(false);
        foreach (ElectionActionDefinition candidateDefinition in database.GetValues())
        {
            if (candidateDefinition.Category != ElectionActionDefinition.ReadOnlyDefaultCategory)
            {
                if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.Senate, candidateDefinition, ElectionActionDefinition.Tags.Prerequisite))
                {
                    electionActionDefinition = candidateDefinition;
                    break;
                }
            }
        }
        Game.AssertNotNull(electionActionDefinition);
        Game.Log("[Elect] {1}: Using default action '{0}'", new object[]
        {
            electionActionDefinition.Name,
            this.Empire.Name
        });
        return electionActionDefinition;
    }

    private ElectionResult StartCouncilElectionProcess(Council council)
    {
        // Runs the shared council process synchronously to its end, with this council as
        // representatives owner, interpreter, candidate-count provider and seed provider. Returns
        // null when no council process is set.
        if (this.councilElectionProcess != null)
        {
            ICouncilOwner owner = council.Owner;
            SimulationObjectWrapper simulationContext = owner as SimulationObjectWrapper;
            Game.AssertNotNull(simulationContext);
            Coroutine coroutine = Coroutine.StartCoroutine(this.councilElectionProcess.StartElectionProcess(this, simulationContext, owner.Empire, owner, council, council, council, council, this), null);
            coroutine.RunUntilIsFinished();
            // Cloned because the next council's run disposes and replaces ElectionResult on the
            // same process object.
            return (ElectionResult)this.councilElectionProcess.ElectionResult.Clone();
        }
        return null;
    }

    private void Dispose(bool disposing)
    {
        // The disposed flag makes repeated calls do nothing.
        if (!this.disposed && disposing)
        {
            if (this.councilElectionProcess != null)
            {
                this.councilElectionProcess.Dispose();
                this.councilElectionProcess = null;
            }
            if (this.senateElectionProcess != null)
            {
                this.senateElectionProcess.Dispose();
                this.senateElectionProcess = null;
            }
            this.disposed = true;
        }
    }

    private void SelectNextElectionAction()
    {
        PoliticsDefinition politicsDefinition = null;
        ElectionActionDefinition electionActionDefinition;
        // NextElectionActionInfo is consumed once; later automatic selections use the default
        // action unless it is set again.
        if (this.NextElectionActionInfo != null)
        {
            electionActionDefinition = this.NextElectionActionInfo.SelectedAction;
            politicsDefinition = this.NextElectionActionInfo.SelectedPolitics;
            this.NextElectionActionInfo = null;
        }
        else
        {
            electionActionDefinition = this.GetDefaultAction();
        }
        // A stored choice without politics, and the default action, both target the senate's main
        // politics.
        if (politicsDefinition == null)
        {
            politicsDefinition = this.Senate.MainPolitics;
        }
        Order order = new OrderApplyElectionAction(this.Empire.Index, electionActionDefinition.Name, politicsDefinition.Name);
        Ticket ticket;
        this.Empire.PlayerControllers.Client.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnTicketRaised));
    }

    public enum ElectionMode
    {
        Interactive,
        Headless,
        HeadlessAI
    }

    /// <summary>
    /// Declared in the order Run moves through them; Run finishes only after reaching Acknowledged.
    /// </summary>
    public enum ElectionProcessingState
    {
        Idle,
        SelectingElectionAction,
        SelectedElectionAction,
        ProcessingCouncilElections,
        ProcessedCouncilElections,
        ProcessingSenateElections,
        ProcessedSenateElections,
        ProcessingPopulationDesires,
        ProcessedPopulationDesires,
        Done,
        Acknowledged
    }
}
