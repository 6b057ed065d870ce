/*
 * Tracks one ground battle between an attacking fleet's empire and a colonized star system, from
 * setup through to its final state. The constructor or deserialization stores only GUIDs, and Load
 * resolves them into live empires and the defender node. SetSpawnReport opens a turn: it records
 * the turn, resets both strategy choices and picks valid strategies. SetBattleReport applies the
 * outcome, then either requests the viewer or calls OnBattleFinished to send the report and war
 * point events. Finish moves the battle into a final state once, returns manpower to the
 * appropriate sides and raises the finished event and, for aborts, an aborted event.
 */
#region

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Profiling;
using Cyrotor.Unity.Simulation;
using AI;

#endregion

/// <summary>
/// Version 1 added the two strategies to the saved attributes and version 2 added Location;
/// SerializeAttributes reads them according to the loaded version.
/// </summary>
[SerializationVersion(2)]
public class GroundBattle : ISerializable, IGameEntity, IDisposable, IGalaxyEntityMappingOverride
{
    #region Fields

    /// <summary>
    /// Number of troop types, counted once from the names of GroundBattleTroopType when the type is
    /// first initialized.
    /// </summary>
    public static int TroopTypeCount = Enum.GetNames(typeof(GroundBattleTroopType)).Length;

    /// <summary>
    /// Number of opponents, counted from the names of GroundBattleOpponent; the enum value is also
    /// cast to an index into the per-opponent report arrays.
    /// </summary>
    public static int OpponentCount = Enum.GetNames(typeof(GroundBattleOpponent)).Length;

    /// <summary>
    ///   Holds the name of the reward definition that apply when a ground battle is put on standby.
    /// </summary>
    public static readonly StaticString StandByRewardDefinitionName = new StaticString("StandByGroundBattle");

    /// <summary>
    /// Set by Dispose(bool) so that a second Dispose call does nothing.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Saved GUID of the defender node. Load refreshes it while the system still exists, so it can
    /// still find the node after the system is gone.
    /// </summary>
    private GameEntityGUID gameNodeGUID;
    /// <summary>
    /// Empire the attacking fleet is shown as, which may differ from AttackerEmpireGUID. War
    /// points, the war lookup and the spawn-time fleet filter use this empire.
    /// </summary>
    private GameEntityGUID displayedAttackerEmpireGUID;

    #endregion

    #region Constructor and Destructor

    /// <summary>
    /// Parameterless constructor used before deserialization; strategies start empty and Location
    /// defaults to StarSystem until SerializeAttributes overwrites them.
    /// </summary>
    public GroundBattle()
    {
        this.AttackerStrategy = StaticString.Empty;
        this.DefenderStrategy = StaticString.Empty;
        this.Location = GroundBattleLocation.StarSystem;
    }

    /// <summary>
    /// Records GUIDs only, not the live objects; the empire and node references stay null until
    /// Load resolves them.
    /// </summary>
    public GroundBattle(GameEntityGUID guid, Fleet attackerFleet, ColonizedStarSystem defenderSystem, StaticString attackerStrategy, StaticString defenderStrategy, bool canBeReplayed = false)
    {
        this.GUID = guid;
        this.AttackerEmpireGUID = attackerFleet.Empire.GUID;
        this.displayedAttackerEmpireGUID = attackerFleet.DisplayedEmpire.GUID;
        this.AttackerFleetGUID = attackerFleet.GUID;
        this.DefenderColonizedStarSystemGUID = defenderSystem.GUID;
        this.CanBeReplayed = canBeReplayed;

        this.State = GroundBattleState.Ongoing;
        this.Location = GroundBattleLocation.StarSystem;
        // The location comes from the runtime type of the defender system. For example, an
        // ExploitedStarSystem gives Mothership, a PirateLair gives PirateLair and any other type
        // stays StarSystem.
        if (defenderSystem is ExploitedStarSystem)
        {
            this.Location = GroundBattleLocation.Mothership;
        }
        else if (defenderSystem is PirateLair)
        {
            this.Location = GroundBattleLocation.PirateLair;
        }

        this.AttackerStrategy = attackerStrategy;
        this.DefenderStrategy = defenderStrategy;
    }

    #endregion

    #region Delegates and Events

    /// <summary>
    /// Raised by RequestDisplayViewer when SetBattleReport decides the active player should watch
    /// the battle.
    /// </summary>
    public event EventHandler<GroundBattleViewerDisplayRequestedEventArgs> OnViewerDisplayRequested;

    /// <summary>
    /// Raised by Finish after the state is set and manpower has been returned, and before any
    /// aborted event is sent.
    /// </summary>
    public event GroundBattleEvent OnGroundBattleFinished;

    /// <summary>
    /// Raised at the end of SetSpawnReport, after the strategies have been updated.
    /// </summary>
    public event GroundBattleEvent OnGroundBattleSpawnReportReceived;

    /// <summary>
    /// Raised first by OnBattleFinished, before any war point or report events.
    /// </summary>
    public event GroundBattleEvent OnGroundBattleBattleReportReceived;

    /// <summary>
    /// Raised by AutoStart, which Update calls once the setup time limit has passed.
    /// </summary>
    public event GroundBattleEvent OnGroundBattleAutoStart;

    public delegate void GroundBattleEvent(GroundBattle groundBattle);

    #endregion

    #region Properties

    public GameEntityGUID GUID { get; private set; }

    public GameEntityGUID AttackerFleetGUID { get; private set; }

    public GameEntityGUID DefenderColonizedStarSystemGUID { get; private set; }

    public GameEntityGUID AttackerEmpireGUID { get; private set; }

    public Empire AttackerEmpire { get; private set; }

    public Empire DisplayedAttackerEmpire { get; private set; }

    public Empire DefenderEmpire { get; private set; }

    public GameEntityGUID DefenderEmpireGUID { get; private set; }

    /// <summary>
    /// Looked up in the repository on every read, so it returns null once the system no longer
    /// exists.
    /// </summary>
    public ColonizedStarSystem DefenderColonizedStarSystem
    {
        get
        {
            return this.TryRetrieveDefenderSystem();
        }
    }

    public GroundBattleLocation Location { get; private set; }

    public StarSystemNode DefenderNode { get; private set; }

    /// <summary>
    /// Set by SetAttackerStrategy and cleared by SetSpawnReport, so the attacker can set a strategy
    /// once per spawn report.
    /// </summary>
    public bool IsAttackerStrategySet { get; private set; }

    public bool IsDefenderStrategySet { get; private set; }

    /// <summary>
    ///   The strategy the attacker want to use or is using.
    /// </summary>
    public StaticString AttackerStrategy { get; private set; }

    /// <summary>
    ///   The strategy the defender want to use or is using.
    /// </summary>
    public StaticString DefenderStrategy { get; private set; }

    public GroundBattleSpawnReport SpawnReport { get; private set; }

    public GroundBattleBattleReport BattleReport { get; private set; }

    public GroundBattleState State { get; private set; }

    public int CurrentTurn { get; private set; }

    public int TurnWhenFinished { get; private set; }

    public bool CanBeReplayed { get; private set; }

    /// <summary>
    /// Once true, later Finish calls return at once. Load also sets it when the defender system can
    /// no longer be found.
    /// </summary>
    public bool Finished { get; private set; }

    /// <summary>
    ///   The game time limit for automatically starting the battle. Reset to 0 once the battle has started automatically.
    /// </summary>
    public double SetupTimeLimit { get; private set; }

    /// <summary>
    ///   The game entities are all loaded at that time. This method will try to retrieve the attacker empires, the ColonizedStarSystem, the DefenderEmpire and the DefenderNode.
    ///   If the ColonizedStarSystem is not found, the Ground Battle is simply closed.
    /// </summary>
    public void Load()
    {
        // Each lookup only assigns on success, so an empire that is not found leaves its property
        // unchanged.
        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        Empire actualAttackerEmpire;
        if (gameEntityRepositoryService.TryGetValue(this.AttackerEmpireGUID, out actualAttackerEmpire))
        {
            this.AttackerEmpire = actualAttackerEmpire;
        }

        Empire actualDisplayedAttackerEmpire;
        if (gameEntityRepositoryService.TryGetValue(this.displayedAttackerEmpireGUID, out actualDisplayedAttackerEmpire))
        {
            this.DisplayedAttackerEmpire = actualDisplayedAttackerEmpire;
        }

        ColonizedStarSystem defenderSystem = this.TryRetrieveDefenderSystem();

        // While the system exists, the defender empire and node GUIDs are refreshed from it. These
        // saved GUIDs are all the else branch has to work with later.
        if (defenderSystem != null)
        {
            this.DefenderEmpire = defenderSystem.Empire;
            Game.AssertNotNull(this.DefenderEmpire);
            this.DefenderEmpireGUID = this.DefenderEmpire.GUID;

            this.DefenderNode = defenderSystem.Node;
            Game.AssertNotNull(this.DefenderNode);
            this.gameNodeGUID = this.DefenderNode.GUID;
        }
        else
        {
            // The defender system is gone. The defender empire and node are rebuilt from their
            // saved GUIDs, and the battle is marked finished without going through Finish, so no
            // manpower is returned and no event is raised.
            IGameEntity gameEntity;
            gameEntityRepositoryService.TryGetValue(this.DefenderEmpireGUID, out gameEntity);
            this.DefenderEmpire = gameEntity as Empire;
            Game.AssertNotNull(this.DefenderEmpire);

            gameEntityRepositoryService.TryGetValue(this.gameNodeGUID, out gameEntity);
            this.DefenderNode = gameEntity as StarSystemNode;
            Game.AssertNotNull(this.DefenderNode);

            this.Finished = true;
        }
    }

    /// <summary>
    ///   Send an order to the simulation to put this battle on Standby.
    /// </summary>
    public void OrderStandBy()
    {
        // The order goes through the attacker's client controller; StandBy applies the result
        // directly.
        var order = new OrderStandByServerGroundBattle(this.GUID);
        this.AttackerEmpire.PlayerControllers.Client.PostOrder(order);
    }

    /// <summary>
    ///   Put the battle on Standby and finish it.
    /// </summary>
    public void StandBy()
    {
        // Goes through Finish, so on standby both sides get their manpower back and the defender
        // may gain stand-by war points.
        this.Finish(GroundBattleState.Standy);
    }

    /// <summary>
    ///   Put the battle on finished state.
    ///   Set the states to the appropriate values, trigger the finished event, trigger the gui event and propagate events with rewards of finished state.
    /// </summary>
    public void Finish(GroundBattleState state)
    {
        // Makes Finish run only once: the first final state wins and later calls change nothing.
        if (this.Finished)
        {
            return;
        }

        this.Finished = true;
        Game.Assert(state != GroundBattleState.Ongoing);
        this.State = state;

        // A replay does not record the end turn, so TurnWhenFinished keeps its earlier value.
        if (state != GroundBattleState.Replay)
        {
            var endTurnService = Services.GetService<IEndTurnService>();
            Game.AssertNotNull(endTurnService);
            this.TurnWhenFinished = endTurnService.Turn;
        }

        //term used to rise the aborted event at the right moment
        var aborted = false;

        // Each final state decides who gets manpower back. Both aborts and Standby return the
        // attacker's; the diplomatic abort and Standby also return the defender's; each victory
        // returns only the winner's. An attacker-eliminated abort returns the defender's but does
        // not set aborted.
        switch (this.State)
        {
            case GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore:
                this.GiveBackManpower(GroundBattleOpponent.Attacker);
                aborted = true;
                break;
            case GroundBattleState.Aborted_DiplomaticRelationChange:
                this.GiveBackManpower(GroundBattleOpponent.Attacker);
                this.GiveBackManpower(GroundBattleOpponent.Defender);
                aborted = true;
                break;
            case GroundBattleState.Aborted_AttackerEliminated:
                this.GiveBackManpower(GroundBattleOpponent.Defender);
                break;
            case GroundBattleState.AttackerVictory:
                this.GiveBackManpower(GroundBattleOpponent.Attacker);
                break;
            case GroundBattleState.DefenderVictory:
                this.GiveBackManpower(GroundBattleOpponent.Defender);
                break;
            case GroundBattleState.Standy:
                this.GiveBackManpower(GroundBattleOpponent.Attacker);
                this.GiveBackManpower(GroundBattleOpponent.Defender);
                // The stand-by reward is looked up by StandByRewardDefinitionName. War points are
                // notified only when the definition exists and its value is above zero, and they
                // go to the defender against the attacker.
                var standByRewardDefinitionDatabase = Databases.GetDatabase<WarPointsRewardDefinition>(false);
                Game.AssertNotNull(standByRewardDefinitionDatabase);
                WarPointsRewardDefinition standByRewardDefinition;
                if (standByRewardDefinitionDatabase.TryGetValue(GroundBattle.StandByRewardDefinitionName, out standByRewardDefinition))
                {
                    float standByRewardValue = standByRewardDefinition.ComputeValue();
                    if (standByRewardValue > 0)
                    {
                        var eventService = Services.GetService<IEventService>();
                        Game.AssertNotNull(eventService);
                        eventService.Notify(new EventWarPointsGainedFromGroundBattle(this.DefenderEmpire, this.AttackerEmpire, standByRewardValue));
                    }
                }
                break;
            case GroundBattleState.Replay:
                // A replay returns both sides' manpower as counted in the spawn report, not the
                // battle report.
                this.GiveBackManpower(GroundBattleOpponent.Attacker, true);
                this.GiveBackManpower(GroundBattleOpponent.Defender, true);
                break;
            default:
                // Any state not listed, Ongoing included, reaches this throw once past the
                // assertion.
                throw new NotImplementedException();
        }

        if (this.OnGroundBattleFinished != null)
        {
            this.OnGroundBattleFinished(this);
        }

        // The aborted event is sent only after OnGroundBattleFinished listeners have run, and it
        // is addressed to the attacker empire.
        if (aborted)
        {
            var eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventGroundBattleAborted(this.AttackerEmpire, this));
        }
    }

    public void Dispose()
    {
        Diagnostics.Log("Disposing GroundBattle {0}", this.GUID);
        this.Dispose(true);
    }

    /// <summary>
    /// Matches by GUID against the attacker first, then the defender. Any other empire logs a
    /// warning and gets an empty string.
    /// </summary>
    public string GetStrategyNameOfEmpire(Empire empire)
    {
        if (empire.GUID == this.AttackerEmpire.GUID)
        {
            return this.AttackerStrategy;
        }

        if (empire.GUID == this.DefenderEmpire.GUID)
        {
            return this.DefenderStrategy;
        }
        Gui.LogWarning("Empire {0} is neither defender or attacker.", empire.LocalizedName);
        return string.Empty;
    }

    /// <summary>
    /// Posts the choice as an order through the attacker's client; the strategy itself is stored
    /// later by SetAttackerStrategy. Does nothing once a strategy is set for this spawn report.
    /// </summary>
    public void SelectAttackerStrategy(StaticString attackerStrategy)
    {
        if (this.IsAttackerStrategySet)
        {
            return;
        }

        var orderGroundBattleSelectAttackerStrategy = new OrderGroundBattleSelectAttackerStrategy(this.GUID, attackerStrategy);
        this.AttackerEmpire.PlayerControllers.Client.PostOrder(orderGroundBattleSelectAttackerStrategy);
    }

    /// <summary>
    /// Same as SelectAttackerStrategy, but the order goes through the defender empire's client.
    /// </summary>
    public void SelectDefenderStrategy(StaticString defenderStrategy)
    {
        if (this.IsDefenderStrategySet)
        {
            return;
        }

        var orderGroundBattleSelectDefenderStrategy = new OrderGroundBattleSelectDefenderStrategy(this.GUID, defenderStrategy);
        this.DefenderEmpire.PlayerControllers.Client.PostOrder(orderGroundBattleSelectDefenderStrategy);
    }

    /// <summary>
    /// The first call after a spawn report wins; later calls are ignored until SetSpawnReport
    /// clears the flag.
    /// </summary>
    public void SetAttackerStrategy(StaticString attackerStrategy)
    {
        if (this.IsAttackerStrategySet)
        {
            return;
        }

        this.AttackerStrategy = attackerStrategy;
        this.IsAttackerStrategySet = true;
    }

    public void SetDefenderStrategy(StaticString defenderStrategy)
    {
        if (this.IsDefenderStrategySet)
        {
            return;
        }

        this.DefenderStrategy = defenderStrategy;
        this.IsDefenderStrategySet = true;
    }

    /// <summary>
    /// Starts a new setup phase. Clearing BattleReport makes HasBeenComputedForThisTurn false again
    /// until a new report arrives. A time limit of 0 turns off the automatic start in Update.
    /// </summary>
    public void SetSpawnReport(GroundBattleSpawnReport spawnReport, double timeLimit = 0)
    {
        this.SpawnReport = spawnReport;
        this.BattleReport = null;
        this.SetupTimeLimit = timeLimit;

        var gameService = Services.GetService<IGameService>();
        Game.Assert(gameService != null);
        var game = gameService.Game as Game;
        Game.Assert(game != null);
        this.CurrentTurn = game.Turn;

        //reset strategy flags.
        this.IsAttackerStrategySet = false;
        this.IsDefenderStrategySet = false;

        //set the manpower stock of all fleets now docked to that node to 0.
        for (int i = 0; i < this.DefenderNode.DockedEntities.Count; i++)
        {
            Fleet fleet = this.DefenderNode.DockedEntities[i];

            if ((fleet.Empire == this.AttackerEmpire && fleet.DisplayedEmpire == this.DisplayedAttackerEmpire) || (fleet.Empire == this.DefenderEmpire && fleet.DisplayedEmpire == this.DefenderEmpire))
            {
                foreach (Ship ship in fleet.ShipsIncludingHero)
                {
                    ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, 0f);
                }

                fleet.Refresh(false);
            }
        }

        //now the properties are applied, let's update the strategies.
        this.UpdateStrategy(GroundBattleOpponent.Attacker);
        this.UpdateStrategy(GroundBattleOpponent.Defender);

        if (this.OnGroundBattleSpawnReportReceived != null)
        {
            this.OnGroundBattleSpawnReportReceived(this);
        }
    }

    /// <summary>
    ///   Retrieve the battle report from the AI.
    /// </summary>
    public void SetBattleReport(GroundBattleBattleReport battleReport)
    {
        // If the battle can be replayed, destructions wait: OnReplayRefused applies them, while
        // OnReplayAccepted finishes as Replay and skips them.
        this.BattleReport = battleReport;
        ColonizedStarSystem defenderCoslonizedStarSystem = this.TryRetrieveDefenderSystem();
        Game.AssertNotNull(defenderCoslonizedStarSystem);

        if (!this.CanBeReplayed)
        {
            this.ApplyDestructions();
        }

        //if the player is attacker or defender
        var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        var activePlayerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        // The viewer is considered only when the active player's empire, compared by Index, is the
        // attacker or the defender; any other player goes straight to OnBattleFinished.
        if (this.AttackerEmpire.Index == activePlayerEmpire.Index || this.DefenderEmpire.Index == activePlayerEmpire.Index)
        {
            //if the player set the option to watch the ground battle (don't get triggered for spectator).
            if (Application.Registry.GetValue<bool>(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, true))
            {
                //assume player will want to watch if victory and not human game option disabled.
                bool needViewer = !this.BattleReport.DefenderSurrendered;
                if (needViewer)
                {
                    MajorEmpire majorEmpire = activePlayerEmpire as MajorEmpire;
                    // The viewer also needs a major empire with a graphical player, and either an
                    // empire index other than 0 or the AI-on-human-players preference turned off.
                    needViewer &= majorEmpire != null && majorEmpire.Player.Type == PlayerType.Graphical && (activePlayerEmpire.Index != 0 || !Application.Preferences.EnableAIOnHumanPlayersAtStartup);
                }

                if (needViewer)
                {
                    //don't show the viewer if an opponent has no troops.
                    for (int opponentTypeIndex = 0; opponentTypeIndex < this.BattleReport.OpponentTroopTypeInitCounts.Length; opponentTypeIndex++)
                    {
                        GroundBattleBattleReportUnitCounts troopInitCounts = this.BattleReport.OpponentTroopTypeInitCounts[opponentTypeIndex];
                        int totalInitCount = 0;
                        for (int troopCountIndex = 0; troopCountIndex < troopInitCounts.Array.Length; troopCountIndex++)
                        {
                            int troopTypeCount = troopInitCounts.Array[troopCountIndex];
                            totalInitCount += troopTypeCount;
                        }
                        if (totalInitCount < 1)
                        {
                            needViewer = false;
                            break;
                        }
                    }
                }

                // When the viewer is requested, this method returns without calling
                // OnBattleFinished.
                if (needViewer)
                {
                    this.RequestDisplayViewer();
                }
                else
                {
                    this.OnBattleFinished();
                }

                return;
            }
        }

        this.OnBattleFinished();
    }

    public bool HasBeenComputedForThisTurn()
    {
        var gameService = Services.GetService<IGameService>();
        Game.Assert(gameService != null);
        var game = gameService.Game as Game;
        Game.Assert(game != null);

        // True when the battle has finished, or when a battle report exists for a spawn report
        // made on the current game turn.
        return this.Finished || (this.CurrentTurn == game.Turn && this.BattleReport != null);
    }

    public GroundBattleResult GetAttackerResult()
    {
        return this.GetOpponentResult(GroundBattleOpponent.Attacker);
    }

    public GroundBattleResult GetDefenderResult()
    {
        return this.GetOpponentResult(GroundBattleOpponent.Defender);
    }

    /// <summary>
    /// Needs a battle report; before one is set, BattleReport is null.
    /// </summary>
    public GroundBattleResult GetOpponentResult(GroundBattleOpponent opponent)
    {
        return this.BattleReport.GetOpponentResult(opponent);
    }

    public void RequestDisplayViewer()
    {
        if (this.OnViewerDisplayRequested != null)
        {
            this.OnViewerDisplayRequested(this, new GroundBattleViewerDisplayRequestedEventArgs());
        }
    }

    /// <summary>
    /// Raises the report-received event first. War point and report events follow only when a
    /// battle report exists.
    /// </summary>
    public void OnBattleFinished()
    {
        if (this.OnGroundBattleBattleReportReceived != null)
        {
            this.OnGroundBattleBattleReportReceived(this);
        }

        if (this.BattleReport != null)
        {
            var eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);

            var warRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
            Game.AssertNotNull(warRepositoryService);

            WarInstance warInstance = null;

            float displayedAttackerEmpireWarPointsTrend = 0;

            // The war is looked up between the displayed attacker and the defender. Without such a
            // war the trend stays 0 and no war points are notified.
            if (warRepositoryService.TryGetWarInstanceOpposingEmpires(this.DisplayedAttackerEmpire, this.DefenderEmpire, out warInstance))
            {
                // The trend is measured as after minus before around the two notifications. For
                // example, a trend of 2 before and 5 after gives 3 for the attacker's report and
                // -3 for the defender's.
                displayedAttackerEmpireWarPointsTrend = -warInstance.GetWarPointsTrend(warInstance.GetRole(this.DisplayedAttackerEmpire));

                //need to notify one event per empire, the eventargs type is not good enough to properly notify an event regarding both opponents
                eventService.Notify(new EventWarPointsGainedFromGroundBattle(this.DisplayedAttackerEmpire, this.DefenderEmpire, this.BattleReport.AttackerWarPointReward));
                eventService.Notify(new EventWarPointsGainedFromGroundBattle(this.DefenderEmpire, this.DisplayedAttackerEmpire, this.BattleReport.DefenderWarPointReward));

                displayedAttackerEmpireWarPointsTrend += warInstance.GetWarPointsTrend(warInstance.GetRole(this.DisplayedAttackerEmpire));
            }

            eventService.Notify(new EventGroundBattleReport(this.AttackerEmpire, this, displayedAttackerEmpireWarPointsTrend));
            eventService.Notify(new EventGroundBattleReport(this.DefenderEmpire, this, -displayedAttackerEmpireWarPointsTrend));
        }
    }

    /// <summary>
    /// Always resolves to the "GroundBattle" mapping name.
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = "GroundBattle";
        return true;
    }

    /// <summary>
    /// Always reports success with a null interpreter context.
    /// </summary>
    public bool TryResolve(out InterpreterContext context)
    {
        context = null;
        return true;
    }

    /// <summary>
    /// Meant to be polled. The limit is reset to 0 before AutoStart runs, so the automatic start
    /// fires only once per time limit.
    /// </summary>
    public void Update()
    {
        // Check if we need to start automatically.
        if (this.SetupTimeLimit > 0 && Game.Time >= this.SetupTimeLimit)
        {
            this.SetupTimeLimit = 0;
            this.AutoStart();
        }
    }

    public int[] GetTroopTypeFinalCountsByIndex(int opponentIndex)
    {
        // Reads the final counts of the last round, so the report needs at least one round.
        return this.BattleReport.Rounds[this.BattleReport.RoundsCount - 1].OpponentTroopTypeFinalCounts[opponentIndex].Array;
    }

    public int[] GetTroopTypeInitCountsByIndex(int opponentIndex)
    {
        return this.SpawnReport.OpponentTroopTypeInitCounts[opponentIndex];
    }

    /// <summary>
    /// Clears the replay flag so a replay happens only once, then finishes as Replay. That returns
    /// manpower from the spawn report and applies no destructions.
    /// </summary>
    public void OnReplayAccepted()
    {
        this.CanBeReplayed = false;
        this.Finish(GroundBattleState.Replay);
    }

    /// <summary>
    /// Applies the destructions that SetBattleReport skipped; the battle is not finished here.
    /// </summary>
    public void OnReplayRefused()
    {
        this.CanBeReplayed = false;
        this.ApplyDestructions();
    }

    public void AutoStart()
    {
        if (this.OnGroundBattleAutoStart != null)
        {
            this.OnGroundBattleAutoStart(this);
        }
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Each call both writes and reads: the current value is passed in and the result is
        // assigned back, so one method handles saving and loading.
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.AttackerEmpireGUID = serializer.SerializeAttribute<GameEntityGUID>("AttackerEmpireGUID", this.AttackerEmpireGUID);
        this.AttackerFleetGUID = serializer.SerializeAttribute<GameEntityGUID>("AttackerFleetGUID", this.AttackerFleetGUID);
        this.DefenderColonizedStarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("DefenderColonizedStarSystemGUID", this.DefenderColonizedStarSystemGUID);
        this.CurrentTurn = serializer.SerializeAttribute<int>("Turn", this.CurrentTurn);
        this.DefenderEmpireGUID = serializer.SerializeAttribute<GameEntityGUID>("DefenderEmpireGUID", this.DefenderEmpireGUID);
        this.gameNodeGUID = serializer.SerializeAttribute<GameEntityGUID>("GameNodeGUID", this.gameNodeGUID);
        this.Finished = serializer.SerializeAttribute<bool>("Finished", this.Finished);
        this.TurnWhenFinished = serializer.SerializeAttribute<int>("TurnWhenFinished", this.TurnWhenFinished);
        this.State = serializer.SerializeAttribute<GroundBattleState>("State", this.State);
        this.displayedAttackerEmpireGUID = serializer.SerializeAttribute<GameEntityGUID>("DisplayedAttackerEmpireGUID", this.displayedAttackerEmpireGUID);
        this.CanBeReplayed = serializer.SerializeAttribute<bool>("CanBeReplayed", this.CanBeReplayed);
        // Versions are checked in order. On an older save the strategies keep their constructor
        // default, and Location is set to StarSystem.
        uint version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            this.AttackerStrategy = serializer.SerializeAttribute<StaticString>("AttackerStrategy", this.AttackerStrategy);
            this.DefenderStrategy = serializer.SerializeAttribute<StaticString>("DefenderStrategy", this.DefenderStrategy);
        }
        if (version >= 2)
        {
            this.Location = serializer.SerializeAttribute<GroundBattle.GroundBattleLocation>("Location", this.Location);
        }
        else
        {
            this.Location = GroundBattle.GroundBattleLocation.StarSystem;
        }
    }

    /// <summary>
    /// Both reports may be null, for example before the first spawn report.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.SpawnReport = serializer.SerializeElement<GroundBattleSpawnReport>("SpawnReport", this.SpawnReport);
        this.BattleReport = serializer.SerializeElement<GroundBattleBattleReport>("BattleReport", this.BattleReport);
    }

    #endregion

    #region IDisposable Methods

    /// <summary>
    /// Releases the entity references and marks the battle disposed when called from Dispose.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            // Free other state (managed objects).
            this.AttackerEmpire = null;
            this.DefenderEmpire = null;
            this.DefenderNode = null;

            this.disposed = true;
        }
    }

    #endregion

    #region Utils Functions

    private void ApplyDestructions()
    {
        // Nothing is destroyed when the defender surrendered.
        if (!this.BattleReport.DefenderSurrendered)
        {
            ColonizedStarSystem defenderColonizedStarSystem = this.TryRetrieveDefenderSystem();

            // The bombardment's destroyed improvement and each round's destroyed improvement are
            // removed only when their GUIDs are valid.
            if (this.BattleReport.BombardmentDestroyedImprovementGUID.IsValid)
            {
                defenderColonizedStarSystem.RemoveStarSystemImprovement(this.BattleReport.BombardmentDestroyedImprovementGUID, true);
            }

            for (int i = 0; i < this.BattleReport.RoundsCount; i++)
            {
                GroundBattleBattleReportRound round = this.BattleReport.Rounds[i];
                if (round.DestroyedImprovementGUID.IsValid)
                {
                    defenderColonizedStarSystem.RemoveStarSystemImprovement(round.DestroyedImprovementGUID, true);
                }
            }

            // Removes converted populations, then bombarded ones, then each round's losses.
            this.DestroyPopulations(this.BattleReport.PermanentlyConvertedPopulations);
            this.DestroyPopulations(this.BattleReport.BombardmentDestroyedPopulations);
            for (int i = 0; i < this.BattleReport.RoundsCount; i++)
            {
                GroundBattleBattleReportRound round = this.BattleReport.Rounds[i];
                this.DestroyPopulations(round.DestroyedPopulations);
            }

            float manpowerStock = defenderColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
            // The defender's remaining stock is its final total minus fleet and population
            // manpower, floored at 0. For example 80 - 30 - 20 = 30.
            float defenderManpowerStock = Math.Max(0, this.BattleReport.OpponentFinalManPowers[1] - this.BattleReport.OpponentFinalFleetManPowers[1] - this.BattleReport.OpponentFinalPopulationManPowers[1]);
            // The stock is only ever lowered. With a current stock of 50 and a computed 30, it
            // becomes 30; with a current stock of 25 it stays at 25.
            if (defenderManpowerStock >= 0 && defenderManpowerStock <= manpowerStock)
            {
                defenderColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, defenderManpowerStock);
            }
        }
    }

    private void DestroyPopulations(List<GroundBattleBattleReportPopulationCount> destroyedPopulations)
    {
        ColonizedStarSystem defenderColonizedStarSystem = this.TryRetrieveDefenderSystem();

        // Does nothing when the defender system is gone or destroyed.
        if (defenderColonizedStarSystem == null || defenderColonizedStarSystem.Destroyed)
        {
            return;
        }

        DepartmentOfTheInterior defenderDepartmentOfTheInterior = defenderColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        for (int i = 0; i < destroyedPopulations.Count; i++)
        {
            var item = destroyedPopulations[i];
            // A negative count takes that many population of the given affinity off the system.
            defenderDepartmentOfTheInterior.TransferPopulationOnStarSystem(defenderColonizedStarSystem, item.Affinity, -item.Count, null, false);
        }
    }

    private Fleet TryRetrieveAttackerFleet()
    {
        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Fleet fleet;
        if (gameEntityRepositoryService.TryGetValue(this.AttackerFleetGUID, out fleet))
        {
            return fleet;
        }

        return null;
    }

    /// <summary>
    /// Goes back to the repository on every call instead of caching, so it returns null as soon as
    /// the system has been removed.
    /// </summary>
    private ColonizedStarSystem TryRetrieveDefenderSystem()
    {
        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        ColonizedStarSystem defenderSystem;
        if (gameEntityRepositoryService.TryGetValue(this.DefenderColonizedStarSystemGUID, out defenderSystem))
        {
            return defenderSystem;
        }

        return null;
    }

    /// <summary>
    /// Works out how much manpower a side gets back. It is normally the battle report's total for
    /// that side, but the spawn report's total when fromSpawnReport is set or no battle report
    /// exists. If neither report exists it is 0.
    /// </summary>
    private void GiveBackManpower(GroundBattleOpponent opponent, bool fromSpawnReport = false)
    {
        float manpowerToGiveBack = 0;
        int opponentIndex = (int)opponent;
        if (this.BattleReport != null && !fromSpawnReport)
        {
            manpowerToGiveBack = this.BattleReport.OpponentTotalManPowers[opponentIndex];
        }
        else if (this.SpawnReport != null)
        {
            manpowerToGiveBack = this.SpawnReport.OpponentTotalManPowers[opponentIndex];
        }
        Empire empire = opponent == GroundBattleOpponent.Attacker ? this.AttackerEmpire : this.DefenderEmpire;

        // For the defender, the planet's own manpower stock (floored at 0) is subtracted and only
        // the rest is returned. For example, a total of 100 with a stock of 40 returns 60.
        if (opponent == GroundBattleOpponent.Defender)
        {
            //soustract planetary manpower to have the final amount to give back as fleet manpower.
            ColonizedStarSystem defenderColonizedStarSystem = this.TryRetrieveDefenderSystem();
            if (defenderColonizedStarSystem != null)
            {
                manpowerToGiveBack -= Math.Max(defenderColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock), 0);
            }
        }
        else
        {
            //Add in docked fleet manpower for attacker exclusively for now.
            var fleets = new List<Fleet>(this.DefenderNode.DockedEntities);
            //Sort by GUID to always give back the manpower in the same order.
            fleets.Sort((a, b) => a.GUID.CompareTo(b.GUID));
            // After the sort by GUID, the list is walked from the highest GUID down, skipping
            // fleets of other empires. Each fleet is filled up to its missing capacity. For
            // example, 100 to return with fleets missing 50 and 30 leaves 20.
            for (int i = fleets.Count - 1; i >= 0 && manpowerToGiveBack > 0; i--)
            {
                Fleet fleet = fleets[i];
                if (fleet.Empire != empire)
                {
                    continue;
                }
                float currentManpower = fleet.GetLocalManpowerStock();
                float maxManpower = fleet.GetMaximumLocalManpower();
                float missingManpower = maxManpower - currentManpower;
                float maximumGivenBackManpower = Math.Min(missingManpower, manpowerToGiveBack);
                fleet.SetLocalManpowerStock(currentManpower + maximumGivenBackManpower);

                manpowerToGiveBack -= maximumGivenBackManpower;
                // Leftovers of 0.01 or less count as fully returned.
                if (manpowerToGiveBack <= 0.01f)
                {
                    break;
                }
            }
        }

        var empireTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        // Whatever the fleets did not take goes to the empire treasury. The amount is passed by
        // ref to the transfer check before the transfer.
        if (empireTreasury != null && empireTreasury.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireManpower, ref manpowerToGiveBack))
        {
            empireTreasury.TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireManpower, manpowerToGiveBack);
        }
    }

    /// <summary>
    /// Keeps the side's current strategy if the spawn report lists it as enabled. Otherwise it
    /// falls back to the first enabled strategy for that side.
    /// </summary>
    private void UpdateStrategy(GroundBattleOpponent groundBattleOpponent)
    {
        int opponentIndex = (int)groundBattleOpponent;
        GroundBattleSpawnReportAvailableStrategy selectedStrategy = null;

        StaticString implicitStrategyName = groundBattleOpponent == GroundBattleOpponent.Attacker ? this.AttackerStrategy : this.DefenderStrategy;
        GroundBattleSpawnReportAvailableStrategy[] strategies = this.SpawnReport.AvailableStrategies[opponentIndex];
        if (!StaticString.IsNullOrEmpty(implicitStrategyName))
        {
            for (int i = 0; i < strategies.Length; i++)
            {
                if (strategies[i].Name == implicitStrategyName && strategies[i].IsEnabled)
                {
                    selectedStrategy = strategies[i];
                    break;
                }
            }
        }

        //Take in account if the implicit strategy is not found or if it's disabled.

        if (selectedStrategy == null)
        {
            for (int i = 0; i < strategies.Length; i++)
            {
                if (strategies[i].IsEnabled)
                {
                    selectedStrategy = strategies[i];
                    break;
                }
            }
            Game.Assert(selectedStrategy != null, "there is no available strategy for {0} of ground battle {1} between {2} and {3}!", groundBattleOpponent.ToString(), this.GUID, this.AttackerEmpire, this.DefenderEmpire);
        }

        if (groundBattleOpponent == GroundBattleOpponent.Attacker)
        {
            this.AttackerStrategy = selectedStrategy.Name;
        }
        else
        {
            this.DefenderStrategy = selectedStrategy.Name;
        }
    }

    /// <summary>
    ///   The strategy names that the players can select or the AI can use.
    /// </summary>
    private List<string> GetAttackerStrategies()
    {
        if (this.SpawnReport == null)
        {
            return null;
        }

        var strategies = new List<string>();
        foreach (var item in this.SpawnReport.AvailableStrategies[(int)GroundBattleOpponent.Attacker])
        {
            if (item.IsEnabled)
            {
                strategies.Add(item.Name);
            }
        }
        return strategies;
    }

    /// <summary>
    /// Same as GetAttackerStrategies, but for the defender's entry in the available strategies.
    /// </summary>
    private List<string> GetDefenderStrategies()
    {
        if (this.SpawnReport == null)
        {
            return null;
        }
        var strategies = new List<string>();
        foreach (var item in this.SpawnReport.AvailableStrategies[(int)GroundBattleOpponent.Defender])
        {
            if (item.IsEnabled)
            {
                strategies.Add(item.Name);
            }
        }
        return strategies;
    }

    /// <summary>
    ///   The descriptor type of the attacker strategies.
    /// </summary>
    public static StaticString AttackerStrategyDescriptorType = "GroundBattleAttackerStrategy";

    /// <summary>
    ///   The descriptor type of the defender strategies.
    /// </summary>
    public static StaticString DefenderStrategyDescriptorType = "GroundBattleDefenderStrategy";

    #endregion

    #region GroundBattleLocation
    /// <summary>
    /// Stored as the Location attribute from serialization version 2 on; the constructor picks the
    /// value from the defender system's type.
    /// </summary>
    public enum GroundBattleLocation : int
    {
        StarSystem = 0,
        Mothership = 1,
        PirateLair = 2,
    }
    #endregion
}
