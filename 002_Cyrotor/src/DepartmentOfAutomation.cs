/*
 * Tracks a stress value stored as an empire property and maps it to one minor state from the
 * database, then applies that state's descriptors to the empire. OnInitialize builds a static list
 * of all states sorted by minimum stress. OnLoadGame picks the current state and subscribes to
 * game events and turn changes, and OnRelease unsubscribes. Each relevant score-providing event
 * runs the interpreter on its stress tokens and feeds the result to AddStress. SetStress then
 * refreshes the empire, reselects the state and raises StressChanged. The state is also reselected
 * at each turn begin, so a prerequisite change is picked up without any stress change.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DepartmentOfAutomation : Agency
{
    /// <summary>
    /// Names of the empire property that holds stress and of the score variable whose providers
    /// change it.
    /// </summary>
    static readonly StaticString StressPropertyName = new StaticString("Stress");
    static readonly StaticString StressScoreVariableName = new StaticString("MinorFactionStress");
    /// <summary>
    /// A single interpreter context is shared by all instances. Each use clears it and registers
    /// "Empire" again while holding a lock on it.
    /// </summary>
    static InterpreterContext interpreterContext = new InterpreterContext();
    public static readonly StaticString ShipMoneyResourceName = new StaticString("MinorEmpireShipMoney");
    public static readonly StaticString ImprovementMoneyResourceName = new StaticString("MinorEmpireImprovementMoney");

    public delegate void OnStressChanged(float newStressValue);
    public event OnStressChanged StressChanged;

    /// <summary>
    /// Static and filled by the first instance to initialize, then reused by every later instance.
    /// UpdateCurrentState depends on it being sorted ascending by MinimumStress.
    /// </summary>
    static List<MinorStateDefinition> possibleStatesSortedByMinimumStress;
    Cyrotor.WeakReference<IEventService> eventService;
    Cyrotor.WeakReference<IEndTurnService> endTurnService;

    public DepartmentOfAutomation(Empire owner) : base(owner) { }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        // The current state is stored as a reference into the MinorStateDefinition database, not
        // by value.
        CurrentMinorState = serializer.SerializeElement
        (
            "CurrentMinorState",
            new Cyrotor.Serialization.DatabaseElementSerializer<MinorStateDefinition>(this.CurrentMinorState, Databases.GetDatabase<MinorStateDefinition>())
        );
    }

    /// <summary>
    /// Asserts that the empire exists and carries the stress property before reading the property's
    /// value.
    /// </summary>
    public float GetStress()
    {
		Game.AssertNotNull(Empire);
        Game.Assert(Empire.HasProperty(StressPropertyName), "Empire must have property " + StressPropertyName);
        return Empire.GetPropertyValue(StressPropertyName);
    }

    /// <summary>
    /// A relative change: the delta is added to the current value and goes through SetStress, so
    /// the same refresh and reselection follow.
    /// </summary>
    public void AddStress(float value)
    {
        this.SetStress(GetStress() + value);
    }

    /// <summary>
    /// Writes the base value, so any modifiers on the property still apply on top of it after the
    /// refresh.
    /// </summary>
    public void SetStress(float value)
    {
		Game.AssertNotNull(Empire);
        Game.Assert(Empire.HasProperty(StressPropertyName), "Empire must have property " + StressPropertyName);
        Empire.SetPropertyBaseValue(StressPropertyName, value);
        // The refresh must come before UpdateCurrentState, which reads the refreshed value through
        // GetStress.
        Empire.Refresh(false);
        UpdateCurrentState();
        // Listeners receive the base value passed in, which can differ from GetStress when
        // modifiers apply.
        if (StressChanged != null)
        {
            StressChanged(value);
        }
    }

    protected override System.Collections.IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        var minorStateDatabase = Databases.GetDatabase<MinorStateDefinition>();
        Game.AssertNotNull(minorStateDatabase);
        // Sorting runs only once per process, so the list keeps the database contents seen at the
        // first initialization.
        if (possibleStatesSortedByMinimumStress == null)
        {
            possibleStatesSortedByMinimumStress = new List<MinorStateDefinition>(minorStateDatabase);
            possibleStatesSortedByMinimumStress.Sort(CompareMinorStatesByMinimumStress);
        }
    }

    protected override System.Collections.IEnumerator OnLoadGame(global::Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        // The state is chosen from the loaded stress before subscribing to the events that drive
        // later updates.
        this.UpdateCurrentState();
        this.eventService = Services.GetServiceWeakRef<IEventService>();
        Game.Assert(this.eventService != null && this.eventService.IsAlive);
        this.eventService.Target.EventRaised += this.EventService_EventRaised;
        this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
        Game.Assert(this.endTurnService != null && this.endTurnService.IsAlive);
        this.endTurnService.Target.GameClientStateChange += EndTurnService_GameClientStateChange;
    }

    /// <summary>
    /// Unsubscribes only from services that are still alive, then drops the weak references.
    /// Clearing the static context affects every instance, but each use clears it again before
    /// registering.
    /// </summary>
    protected override void OnRelease()
    {
        if (this.eventService != null && this.eventService.IsAlive)
        {
            this.eventService.Target.EventRaised -= this.EventService_EventRaised;
        }
        this.eventService = null;
        if (this.endTurnService != null && this.endTurnService.IsAlive)
        {
            this.endTurnService.Target.GameClientStateChange -= EndTurnService_GameClientStateChange;
        }
        this.endTurnService = null;
        if (interpreterContext != null)
        {
            interpreterContext.Clear();
        }

        base.OnRelease();
    }

    /// <summary>
    /// Two-pass selection. The first loop counts the states whose minimum stress is at or below the
    /// current stress. With minimums 0, 20 and 50 and a stress of 30, it stops at index 2 because
    /// 50 &gt; 30.
    /// </summary>
    protected void UpdateCurrentState()
    {
        float stress = GetStress();
        int index = 0;
        for (; index < possibleStatesSortedByMinimumStress.Count; index++)
        {
            var state = possibleStatesSortedByMinimumStress[index];
            if (state.MinimumStress > stress) break;
        }
        Game.Assert(index > 0, "there must be at least one minor state with a 0 minimum stress !");
        var prerequisiteContext = new PrerequisiteContext(this.empire.SimulationObject);
        // Steps back to the highest eligible state, then walks down until a state passes all its
        // prerequisites. In the example it tries the 20 state first and falls back to the 0 state
        // if a prerequisite fails.
        index--;
        for (; index >= 0; index--)
        {
            var state = possibleStatesSortedByMinimumStress[index];
            bool valid = true;
            if (state.Prerequisites != null)
            {
                // Stops at the first failing prerequisite. A state with no prerequisites is always
                // valid.
                for (int i = 0; i < state.Prerequisites.Length && valid; i++)
                {
                    // The context is static and shared, so it is cleared and refilled inside the
                    // lock for each check.
                    lock (interpreterContext)
                    {
                        interpreterContext.Clear();
                        interpreterContext.Register("Empire", this.empire);
                        prerequisiteContext.InterpreterContext = interpreterContext;
                        var prerequisite = state.Prerequisites[i];
                        valid = prerequisite.Check(prerequisiteContext);
                    }
                }
            }
            if (valid) break;
        }
        Game.Assert(index >= 0, "there must be at least one minor state always available !");
        var newState = possibleStatesSortedByMinimumStress[index];
        // The old state's descriptors are removed before the new state's are added, so the empire
        // never holds both. Nothing happens and no notification fires when the state is unchanged.
        if (this.CurrentMinorState != newState)
        {
            if (this.CurrentMinorState != null)
            {
                foreach (var descriptor in this.CurrentMinorState.GetDescriptors())
                {
                    this.Empire.RemoveDescriptor(descriptor);
                }
            }
            this.CurrentMinorState = newState;
            if (this.CurrentMinorState != null)
            {
                foreach (var descriptor in this.CurrentMinorState.GetDescriptors())
                {
                    this.Empire.AddDescriptor(descriptor, false);
                }
            }
            this.NotifyMinorStateChanged();
        }
    }

    /// <summary>
    /// Orders states ascending by MinimumStress. Equal minimums compare as 0, and List.Sort is not
    /// stable, so such states may end up in either order.
    /// </summary>
    static int CompareMinorStatesByMinimumStress(MinorStateDefinition minorState1, MinorStateDefinition minorState2)
    {
        if (minorState1.MinimumStress > minorState2.MinimumStress) return 1;
        if (minorState1.MinimumStress == minorState2.MinimumStress) return 0;
        return -1;
    }

    public delegate void OnMinorStateChanged(MinorEmpire empire, MinorStateDefinition stateDefinition);
    public event OnMinorStateChanged MinorStateChanged;
    public MinorStateDefinition CurrentMinorState { get; private set; }

    void NotifyMinorStateChanged()
    {
        if (MinorStateChanged != null)
        {
            // The `as` cast yields null when the owner is not a MinorEmpire, and listeners then
            // receive null.
            var minorEmpire = this.Empire as MinorEmpire;
            MinorStateChanged(minorEmpire, this.CurrentMinorState);
        }
    }

    /// <summary>
    /// Counts only events that implement IScoreProviderEvent and pass IsEventRelevantForStress.
    /// Each provider for the stress variable is evaluated with "Empire" bound to this empire, and
    /// its result is added at once. One event can therefore apply several stress changes, each
    /// refreshing the empire and reselecting the state.
    /// </summary>
    void ParseEventForStress(GameEvent gameEvent)
    {
        var scoreProviderEvent = gameEvent as IScoreProviderEvent;
        if (scoreProviderEvent != null)
        {
            if (!IsEventRelevantForStress(gameEvent))
            {
                return;
            }
            var scoreProviderSet = ScoreProviderEvent.GetScoreProviderListDefinition(scoreProviderEvent);
            if (scoreProviderSet != null && scoreProviderSet.ScoreProviders != null)
            {
                for (int i = 0; i < scoreProviderSet.ScoreProviders.Length; i++)
                {
                    var scoreProvider = scoreProviderSet.ScoreProviders[i];
                    if (scoreProvider.VariableName != StressScoreVariableName)
                        continue;
                    var tokens = scoreProvider.Tokens;
                    lock (interpreterContext)
                    {
                        interpreterContext.Clear();
                        interpreterContext.Register("Empire", this.empire);
                        float value = 0f;
                        try
                        {
                            // The boxed result is cast to float, so a non-float result throws. The
                            // catch rethrows unchanged, so any failure propagates out of the event
                            // handler.
                            value = (float)Interpreter.Execute(tokens, interpreterContext);
                        }
                        catch(Exception)
                        {
                            throw;
                        }
                        // AddStress runs while still holding the interpreter lock and reaches
                        // UpdateCurrentState, which locks the same object again. This works
                        // because Monitor locks are reentrant on the same thread.
                        this.AddStress(value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Events that are not about an empire, and events about this empire, are always relevant. Of
    /// other empires' events, only EventMinorEmpireIntegrated counts, and only when that empire's
    /// home system lies in the same constellation as ours.
    /// </summary>
    bool IsEventRelevantForStress(GameEvent gameEvent)
    {
        var empireEvent = gameEvent as EmpireEvent;
        if (empireEvent == null)
        {
            return true;
        }
        if (empireEvent.Empire.Index == this.Empire.Index)
        {
            return true;
        }
        var minorAbsorbedEvent = gameEvent as EventMinorEmpireIntegrated;
        // Execution reaches here only when the indices differ, so the second test always passes.
        if (minorAbsorbedEvent != null && minorAbsorbedEvent.Empire.Index != this.Empire.Index)
        {
            var ourDotI = this.Empire.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(ourDotI);
            Game.AssertNotNull(ourDotI.HomeSystemNode);
            Game.AssertNotNull(ourDotI.HomeSystemNode.Constellation);
            var theirDotI = minorAbsorbedEvent.Empire.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(theirDotI);
            // A null home system node on their side makes the event irrelevant, while on our side
            // it is asserted to be non-null.
            if (theirDotI.HomeSystemNode != null &&
                theirDotI.HomeSystemNode.Constellation == ourDotI.HomeSystemNode.Constellation)
                return true;
        }
        return false;
    }

    void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        this.ParseEventForStress(e.RaisedEvent);
    }

    void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only the turn-begin client state triggers a reselection; all other state changes are
        // ignored.
        if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
            this.UpdateCurrentState();
    }
}
