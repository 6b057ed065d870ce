/*
 * Abstract base for a game-side interface that ties a Session, a game service, a finite state
 * machine, a MessageBox and order tickets together. The constructor subscribes to session, state
 * machine and game service events, reads the user's Steam ID, and builds a table of order
 * processors from attributes on the concrete class. Each Update runs the state machine, then
 * drains the MessageBox through the abstract ProcessMessage, then calls ProcessOrders. Trace
 * registers tickets under an order's ticket number, and OnTicketRaised fires and then forgets
 * them. Dispose unhooks every subscription and disposes the MessageBox.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Xml;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public abstract class GameInterface : IGameInterface, IDisposable
{
    /// <summary>
    /// Keyed by each attribute's OrderType; the attribute lookup passes true, so attributes
    /// inherited from base classes are included.
    /// </summary>
    protected Dictionary<Type, OrderProcessorInfo> orderProcessorInfoByType = new Dictionary<Type, OrderProcessorInfo>();

    private bool disposed;

    /// <summary>
    /// Set once the managed part of Dispose has started, so that part runs only once even if
    /// Dispose(true) is re-entered.
    /// </summary>
    private bool disposing;

    /// <summary>
    /// Each order ticket number can map to several tickets. The dictionary is locked for lookups
    /// and edits, and each list is locked separately while it is read or appended.
    /// </summary>
    private Dictionary<ulong, List<Ticket>> ticketsByOrderID = new Dictionary<ulong, List<Ticket>>();

    public event EventHandler<FiniteStateChangeEventArgs> StateChange;

    public GameInterface(Session session)
    {
        this.Session = session;
        this.Session.SessionChange += new EventHandler<SessionChangeEventArgs>(this.Session_SessionChange);
        // Stays Zero when Steam is not running.
        this.SteamIDUser = SteamID.Zero;
        if (SteamAPI.IsSteamRunning)
        {
            this.SteamIDUser = SteamAPI.SteamUser.SteamID;
        }

        this.FiniteStateMachine = new FiniteStateMachine();
        this.FiniteStateMachine.StateChange += new EventHandler<FiniteStateChangeEventArgs>(this.FiniteStateMachine_StateChange);
        // Held weakly; if the service is missing or collected, no GameChange events arrive and
        // Game stays null.
        this.GameService = Services.GetServiceWeakRef<IGameService>();
        if (this.GameService != null && this.GameService.IsAlive)
        {
            this.GameService.Target.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
            this.GameService.Target.CreateGameComplete += new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);
        }
        else
        {
            Diagnostics.LogError("The game service is missing.");
        }

        OrderProcessorAttribute[] processorAttributes = this.GetType().GetCustomAttributes(typeof(OrderProcessorAttribute), true) as OrderProcessorAttribute[];
        for (int i = 0; i < processorAttributes.Length; i++)
        {
            OrderProcessorInfo processorInfo = new OrderProcessorInfo();
            processorInfo.Initialize(this, processorAttributes[i]);
            // Dictionary.Add throws on a duplicate key, so two attributes naming the same
            // OrderType make the constructor throw.
            orderProcessorInfoByType.Add(processorAttributes[i].OrderType, processorInfo);
        }
    }

    /// <summary>
    /// The finalizer path skips all unhooking; Dispose(false) only clears MessageBox and marks the
    /// object disposed.
    /// </summary>
    ~GameInterface()
    {
        this.Dispose(false);
        this.Session = null;
    }

    public FiniteState CurrentState
    {
        get { return this.FiniteStateMachine.CurrentState; }
    }

    public MessageBox MessageBox
    {
        get;
        protected set;
    }

    /// <summary>
    /// Gets the game.
    /// </summary>
    /// <value>
    /// The game.
    /// </value>
    public Game Game
    {
        get;
        private set;
    }

    public SteamID SteamIDUser
    {
        get;
        private set;
    }

    internal Session Session
    {
        get;
        private set;
    }

    protected FiniteStateMachine FiniteStateMachine
    {
        get;
        private set;
    }

    protected Cyrotor.WeakReference<IGameService> GameService
    {
        get;
        private set;
    }

    public abstract void SendMessageToServer(ref Message message);

    /// <summary>
    /// State changes reach subscribers through FiniteStateMachine_StateChange, which re-raises
    /// StateChange.
    /// </summary>
    public void PostStateChange(Type type, params object[] parameters)
    {
        this.FiniteStateMachine.PostStateChange(type, parameters);
    }

    /// <summary>
    /// The state machine runs before messages are drained, and orders are processed only after all
    /// pending messages.
    /// </summary>
    public virtual void Update()
    {
        this.FiniteStateMachine.Update();
        this.UpdateMessageBoxAndProcessOrders();
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// The message is silently dropped while there is no MessageBox.
    /// </summary>
    public void SendMessage(ref Message message, params SteamID[] steamIDRemotes)
    {
        if (this.MessageBox != null)
        {
            this.MessageBox.SendMessage(ref message, steamIDRemotes);
        }
    }

    /// <summary>
    /// Does nothing without a Game. If the statistics service is missing, it logs the turn number
    /// and returns without a snapshot.
    /// </summary>
    public void TakeSnapshot()
    {
        if (this.Game == null)
        {
            return;
        }

        IGameStatisticsManagementService statisticsManagementService = Services.GetService<IGameStatisticsManagementService>();
        if (statisticsManagementService == null)
        {
            Diagnostics.LogWarning("Unable to retrieve the game statistics management service; no statistics will be logged for turn (number: {0})...", this.Game.Turn);
            return;
        }

        Snapshot snapshot = statisticsManagementService.TakeSnapshot(this.Game.Turn);
        if (snapshot != null)
        {
            snapshot.Write("Turn", this.Game.Turn, Snapshot.WriteMode.Overwrite);

            // game empires
            foreach (Empire empire in this.Game.Empires)
            {
                Snapshot empireSnapshot = null;
                // Only major empires get a child snapshot; other empires are skipped.
                MajorEmpire majorEmpire = empire as MajorEmpire;
                if (majorEmpire != null)
                {
                    empireSnapshot = snapshot.TakeSnapshot(majorEmpire.Name);
                    // The empire is refreshed before its values are copied into the snapshot.
                    majorEmpire.Refresh(true);
                    statisticsManagementService.FillEmpireSnapshot(empireSnapshot, majorEmpire, Snapshot.WriteMode.Overwrite);
                }
            }

            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            if (colonizedStarSystemRepositoryService != null)
            {
                Snapshot starSystemSnapshot = null;
                foreach (ColonizedStarSystem starSystem in colonizedStarSystemRepositoryService.GetValues())
                {
                    starSystemSnapshot = snapshot.TakeSnapshot(starSystem.Name);
                    // Ranks for every empire index from 0 to EmpiresCount - 1 are refreshed in one
                    // pass and read in a second.
                    for (int i = 0; i < this.Game.EmpiresCount; i++)
                    {
                        starSystem.RefreshScoreRank(i);
                    }

                    Snapshot globalRankSnapshot = starSystemSnapshot.TakeSnapshot(ColonizedStarSystem.GlobalRankName);
                    for (int j = 0; j < this.Game.EmpiresCount; j++)
                    {
                        int rank = starSystem.GetScoreRank(j);
                        // Negative ranks are not written. For example, if empire 1 ranks 2 in this
                        // system, key "1" gets the value 2 under the global rank child.
                        if (rank > -1)
                        {
                            globalRankSnapshot.Write(j.ToString(), rank, Snapshot.WriteMode.Overwrite);
                        }
                    }
                }
            }
        }
    }

    public virtual void UpdateMessageBoxAndProcessOrders()
    {
        IMessage messageBoxMessage = null;
        SteamID steamIDRemote = default(SteamID);
        // MessageBox is rechecked on every pass, so the loop stops when the queue is empty or the
        // MessageBox has been cleared.
        while (this.MessageBox != null && this.MessageBox.TryReceiveMessage(out messageBoxMessage, out steamIDRemote))
        {
            this.ProcessMessage(ref messageBoxMessage, ref steamIDRemote);
        }
        this.ProcessOrders();
    }

    /// <summary>
    /// Same drain as UpdateMessageBoxAndProcessOrders, but it neither runs the state machine nor
    /// calls ProcessOrders.
    /// </summary>
    public virtual void UpdateSession()
    {
        IMessage messageBoxMessage = null;
        SteamID steamIDRemote = default(SteamID);
        while (this.MessageBox != null && this.MessageBox.TryReceiveMessage(out messageBoxMessage, out steamIDRemote))
        {
            this.ProcessMessage(ref messageBoxMessage, ref steamIDRemote);
        }
    }

    /// <summary>
    /// Throws on a null order. Several tickets may be traced for the same ticket number, and all of
    /// them are raised together later.
    /// </summary>
    public void Trace(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> eventHandler)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }

        ticket = new Ticket(order, eventHandler);
        List<Ticket> tickets = null;
        lock (this.ticketsByOrderID)
        {
            if (!this.ticketsByOrderID.TryGetValue(order.TicketNumber, out tickets))
            {
                tickets = new List<Ticket>();
                this.ticketsByOrderID.Add(order.TicketNumber, tickets);
            }
        }

        // The list is locked on its own so appends do not hold the dictionary lock.
        lock (tickets)
        {
            tickets.Add(ticket);
        }
    }

    protected abstract void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote);

    protected virtual void ProcessOrders()
    {
    }

    /// <summary>
    /// Unknown ticket numbers are ignored. Otherwise each ticket gets the order and is raised with
    /// the action, then the ticket number's entry is removed, so those tickets fire at most once.
    /// </summary>
    protected void OnTicketRaised(ulong ticketNumber, PostOrderResponse action, Cyrotor.Unity.Game.Orders.Order order)
    {
        List<Ticket> tickets = null;
        lock (this.ticketsByOrderID)
        {
            this.ticketsByOrderID.TryGetValue(ticketNumber, out tickets);
        }

        if (tickets != null)
        {
            lock (tickets)
            {
                for (int i = 0; i < tickets.Count; i++)
                {
                    Game.AssertNotNull(order);
                    tickets[i].Order = order;
                    // An exception from one ticket's handler is logged with the order path, so the
                    // remaining tickets are still raised.
                    try
                    {
                        tickets[i].Raise(action);
                    }
                    catch (Exception e)
                    {
                        Diagnostics.LogError("Exception caught: {0}, order path= {1}", e.ToString(), order.Path);
                    }
                }
            }

            lock (this.ticketsByOrderID)
            {
                this.ticketsByOrderID.Remove(ticketNumber);
            }
        }
    }

    /// <summary>
    /// The disposed flag makes repeated calls no-ops. Unsubscribing and disposing the MessageBox
    /// happen only when called with true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (!this.disposing && disposing)
            {
                // Unsubscribed before Abort and Clear, so a state change those calls might raise
                // is not relayed to StateChange.
                this.FiniteStateMachine.StateChange -= new EventHandler<FiniteStateChangeEventArgs>(this.FiniteStateMachine_StateChange);

                this.disposing = disposing;

                this.FiniteStateMachine.Abort();
                this.FiniteStateMachine.Clear();

                if (this.GameService != null && this.GameService.IsAlive)
                {
                    this.GameService.Target.GameChange -= new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
                    this.GameService.Target.CreateGameComplete -= new EventHandler<CreateGameCompleteEventArgs>(this.GameService_CreateGameComplete);
                }

                if (this.Session != null)
                {
                    this.Session.SessionChange -= new EventHandler<SessionChangeEventArgs>(this.Session_SessionChange);
                    this.Session = null;
                }

                if (this.MessageBox != null)
                {
                    this.MessageBox.Dispose();
                    this.MessageBox = null;
                }
            }
            // Runs on both paths; on the finalizer path the MessageBox is dropped without being
            // disposed.
            this.MessageBox = null;
            
            this.disposed = true;
        }
    }

    /// <summary>
    /// Forwards the state machine's original sender and arguments unchanged.
    /// </summary>
    protected virtual void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs eventArgs)
    {
        if (this.StateChange != null)
        {
            this.StateChange(sender, eventArgs);
        }
    }

    protected virtual void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        Cyrotor.Diagnostics.Log("The game interface ({0}) has recieved the game change notification: '{1}'.", this.GetType().ToString(), e.Action.ToString());
        switch (e.Action)
        {
            case GameChangeAction.Created:
                // The cast means a game that is not a Game leaves this property null.
                this.Game = e.Game as Game;
                break;
            // Deleted and Unloaded both clear Game; any other action leaves it unchanged.
            case GameChangeAction.Deleted:
            case GameChangeAction.Unloaded:
                this.Game = null;
                break;
        }
    }

    protected virtual void Session_SessionChange(object sender, SessionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case SessionChangeAction.SessionEnding:
            {
                // Only the subscription is removed; the Session property keeps its value until
                // Dispose.
                this.Session.SessionChange -= new EventHandler<SessionChangeEventArgs>(this.Session_SessionChange);
                break;
            }
        }
    }

    private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
    {
    }
}

/// <summary>
/// Its Begin only forwards the parameters to FiniteState.Begin.
/// </summary>
public class GameState : FiniteState
{
    public GameState()
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
    }
}

/// <summary>
/// Carries a timer's end time, duration and type; the values cannot change after construction.
/// </summary>
public class EndTurnTimeChangedEventArgs : EventArgs
{
    public EndTurnTimeChangedEventArgs(double endTime, double duration, GameTimerType timerType)
    {
        this.EndTime = endTime;
        this.Duration = duration;
        this.TimerType = timerType;
    }

    public double EndTime
    {
        get;
        private set;
    }

    public double Duration
    {
        get;
        private set;
    }

    public GameTimerType TimerType
    {
        get;
        private set;
    }
}
