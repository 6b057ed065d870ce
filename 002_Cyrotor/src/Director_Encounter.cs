/*
 * Turns each encounter phase report into camera shots for the base Director. The constructor and
 * BindOwner register shot definitions under the name of the realization event they need; shots
 * that need no event go under "Arena". ComputePhaseEditing rebuilds a time-sorted list of
 * realization events from the report's instruction tree. It then takes the highest-weighted event
 * type, gathers the valid shots for that type's upcoming events, selects one and shifts the type
 * weights, repeating until the next shot's preferred start reaches the end of the phases edited so
 * far. Debug helpers write an indented trace of these steps, and shot changes set an audio state.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Shot contexts, event-type weights, the event id counter and EditingEndTime all live for the
/// whole instance. Selection history and weights from earlier phases therefore shape the choices
/// made in later ones.
/// </summary>
public class Director_Encounter : Director
{
    public static bool DebugRunDebugger = false;

    /// <summary>
    /// Static, so every instance shares one indent depth. Each Start helper raises it and the
    /// matching End or Failed helper lowers it, so the calls must stay paired for the trace to line
    /// up.
    /// </summary>
    private static int debugReportIndentLevel = 0;

    /// <summary>
    /// Serves two roles: it is the key for shots without an event prerequisite, and it is the type
    /// name that asks for no realization event when tracking.
    /// </summary>
    private static StaticString noEventType = "Arena";

    /// <summary>
    /// Never reset in this class, so ids given to realization events keep rising across phases.
    /// </summary>
    private int nextEventId;

    /// <summary>
    /// Re-sorted by descending weight on each reset. realizationEventTypeToTrackIndex points at the
    /// type tried at the moment, and 0 is the heaviest.
    /// </summary>
    private List<WeightedRealizationEventType> realizationEventTypesToTrack;

    private int realizationEventTypeToTrackIndex;

    private bool debugRunDebuggerForThePhase = false;

    private StringBuilder debugReportBuilder = new StringBuilder();

    /// <summary>
    /// Each definition gets one context under its event name. Contexts are reused across phases,
    /// which keeps their selection counts and last selection times.
    /// </summary>
    private Dictionary<StaticString, List<CameraShotSelectionContext>> shotsByRealizationEventName = new Dictionary<StaticString, List<CameraShotSelectionContext>>();

    /// <summary>
    /// Holds references to contexts from shotsByRealizationEventName that passed validation while
    /// one event type was tracked. It is cleared after each selection.
    /// </summary>
    private List<CameraShotSelectionContext> availableShots = new List<CameraShotSelectionContext>();

    /// <summary>
    /// Rebuilt for every phase and sorted, so GetLastRealizationEventIndexFromTime can stop at the
    /// first event that starts too late.
    /// </summary>
    private List<EncounterRealizationEvent> realizationEvents = new List<EncounterRealizationEvent>();

    /// <summary>
    /// Scratch list that each report instruction fills with candidate events before they are
    /// filtered.
    /// </summary>
    private List<EncounterRealizationEvent> realizationEventsConstructionList = new List<EncounterRealizationEvent>();

    public GalaxyEncounter GalaxyEncounter
    {
        get;
        private set;
    }

    public GalaxyEncounterGroup Owner
    {
        get;
        private set;
    }

    /// <summary>
    /// Sum of all phase durations passed to ComputePhaseEditing. For example, phases of 12 and 8
    /// give 20, so it marks an absolute end time rather than a per-phase one.
    /// </summary>
    public double EditingEndTime
    {
        get;
        private set;
    }

    public Director_Encounter(GalaxyEncounter galaxyEncounter)
        : base()
    {
        this.GalaxyEncounter = galaxyEncounter;
        this.Owner = null;
        this.EditingEndTime = 0D;
        // Owner is still null at this point, so the CouldBeValid filter in PopulateShotDefinitions
        // sees no owner for arena shots.
        this.PopulateShotDefinitions(galaxyEncounter.Encounter.Arena.ArenaDefinition.Shots);
        this.InitRealizationEventTypesToTrack();
    }

    #region Logs
    /// <summary>
    /// Clears the builder and indent, then writes the phase header and the registered shots grouped
    /// by event name. Indent goes 0→1→2, returns to 2 after each event group and ends at 1, so the
    /// shot-selection trace that follows sits one level under the header.
    /// </summary>
    private void Debug_LogPhaseContext(EncounterPhaseReport report)
    {
        this.debugReportBuilder.Length = 0;
        Director_Encounter.debugReportIndentLevel = 0;
        this.debugReportBuilder.Append("Phase #");
        this.debugReportBuilder.Append(report.PhaseIndex);
        this.debugReportBuilder.Append(string.Format(" duration={0:000.00}", report.PhaseDuration));
        Director_Encounter.debugReportIndentLevel++;

        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append("Shots by event:");
        Director_Encounter.debugReportIndentLevel++;

        foreach (StaticString eventName in this.shotsByRealizationEventName.Keys)
        {
            this.Debug_LogIndentLevel();
            this.debugReportBuilder.Append(eventName);

            Director_Encounter.debugReportIndentLevel++;

            List<CameraShotSelectionContext> shotsByEvent = this.shotsByRealizationEventName[eventName];
            foreach (CameraShotSelectionContext shot in shotsByEvent)
            {
                this.Debug_LogIndentLevel();
                this.debugReportBuilder.Append(shot.Definition.Name);
            }

            Director_Encounter.debugReportIndentLevel--;
        }

        Director_Encounter.debugReportIndentLevel--;

        this.Debug_LogNewLine();
    }

    /// <summary>
    /// Opens one shot-selection block with the base class's three next-shot times and indents
    /// everything logged inside it.
    /// </summary>
    private void Debug_LogShotSelectionStart()
    {
        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append(string.Format("Shot selection - preferredStartTime={0:000.00} earlyStartTime={1:000.00} lateStartTime={2:000.00}", this.NextShotPreferredStartTime, this.NextShotEarlyStartTime, this.NextShotLateStartTime));
        Director_Encounter.debugReportIndentLevel++;
    }

    private void Debug_LogShotSelectionEnd()
    {
        Director_Encounter.debugReportIndentLevel--;

        this.Debug_LogNewLine();
    }

    private void Debug_LogShotSelectionFailed()
    {
        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append("The shot selection process failed: no available shot!");
        this.Debug_LogShotSelectionEnd();
    }

    /// <summary>
    /// A null name writes nothing and leaves the indent unchanged.
    /// </summary>
    private void Debug_LogShotSelection_TrackEventTypeStart(StaticString eventName)
    {
        if (eventName == null)
        {
            return;
        }
        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append("Start tracking event of type ");
        this.debugReportBuilder.Append(eventName);
        Director_Encounter.debugReportIndentLevel++;
    }

    private void Debug_LogShotSelection_TrackEventTypeEnd()
    {
        Director_Encounter.debugReportIndentLevel--;
    }

    private void Debug_LogShotSelection_TrackEventTypeFailed(string message)
    {
        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append(message);
        this.Debug_LogShotSelection_TrackEventTypeEnd();
    }

    /// <summary>
    /// The indent is raised even when the event is null, so this always pairs with CheckEventEnd or
    /// CheckEventFailed.
    /// </summary>
    private void Debug_LogShotSelection_CheckEventStart(EncounterRealizationEvent realizationEvent)
    {
        if (realizationEvent != null)
        {
            this.Debug_LogIndentLevel();
            this.debugReportBuilder.Append("Event ");
            this.debugReportBuilder.Append(realizationEvent);
        }
        Director_Encounter.debugReportIndentLevel++;
    }

    private void Debug_LogShotSelection_CheckEventEnd()
    {
        Director_Encounter.debugReportIndentLevel--;
    }

    private void Debug_LogShotSelection_CheckEventFailed(string message)
    {
        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append(message);
        this.Debug_LogShotSelection_CheckEventEnd();
    }

    /// <summary>
    /// For event shots, also logs the window around the event. Example: event at 20, duration 4,
    /// EventStartTimeRatio 0.25 gives a preferred start of 19, and with LateStartTimeRatio 0.5 a
    /// late start of 21.
    /// </summary>
    private void Debug_LogShotSelection_ShotEvaluationStart(Director_Encounter.CameraShotSelectionContext evaluatedShot, EncounterRealizationEvent realizationEvent)
    {
        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append("Evaluation of shot ");
        this.debugReportBuilder.Append(evaluatedShot.ToString());

        CameraShotDefinition_EncounterEvent definition = evaluatedShot.Definition as CameraShotDefinition_EncounterEvent;
        if (definition != null && realizationEvent != null)
        {
            Director_Encounter.debugReportIndentLevel++;
            double preferredStartTime = realizationEvent.StartTime - definition.Duration * (double)definition.EventStartTimeRatio;
            double lateStartTime = preferredStartTime + definition.Duration * (double)definition.LateStartTimeRatio;
            this.Debug_LogIndentLevel();
            this.debugReportBuilder.Append(string.Format("preferredStartTime={0:000.00} lateStartTime={1:000.00}", preferredStartTime, lateStartTime));
            Director_Encounter.debugReportIndentLevel--;
        }

        Director_Encounter.debugReportIndentLevel++;
    }

    private void Debug_LogShotSelection_ShotEvaluationEnd()
    {
        Director_Encounter.debugReportIndentLevel--;
    }

    private void Debug_LogShotSelection_ShotEvaluationFailed(string message)
    {
        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append(message);
        this.Debug_LogShotSelection_ShotEvaluationEnd();
    }

    private void Debug_LogMessage(string message)
    {
        this.Debug_LogIndentLevel();
        this.debugReportBuilder.Append(message);
    }

    /// <summary>
    /// Starts a new line and indents it four spaces per level, so level 2 gives eight spaces.
    /// </summary>
    private void Debug_LogIndentLevel()
    {
        this.Debug_LogNewLine();
        for (int i = 0; i < Director_Encounter.debugReportIndentLevel; i++)
        {
            this.debugReportBuilder.Append(' ');
            this.debugReportBuilder.Append(' ');
            this.debugReportBuilder.Append(' ');
            this.debugReportBuilder.Append(' ');
        }
    }

    private void Debug_LogNewLine()
    {
        this.debugReportBuilder.Append('\n');
    }
    #endregion

    #region Public API

    /// <summary>
    /// True when at least one shot definition was registered under this name, including the "Arena"
    /// key.
    /// </summary>
    public bool IsEventInterestingForDirector(StaticString eventName)
    {
        return this.shotsByRealizationEventName.ContainsKey(eventName);
    }

    /// <summary>
    /// Binds a new owner.
    /// </summary>
    /// <param name="owner">New owner</param>
    public void BindOwner(GalaxyEncounterGroup owner)
    {
        this.Owner = owner;
        // Play configuration shots are added on top of the arena shots registered at construction,
        // without removing any. Binding twice adds them again as new contexts.
        if (this.Owner != null && this.Owner.EncounterGroup.PlayDefinition != null)
        {
            EncounterPlayConfigurationDefinition playDefinition = owner.EncounterGroup.GetPlayConfigurationDefinitionFromName(owner.EncounterGroup.PlayDefinition.Name);
            if (playDefinition != null)
            {
                this.PopulateShotDefinitions(playDefinition.Shots);
            }
        }
    }

    /// <summary>
    /// Only definitions whose CouldBeValid accepts the current owner and encounter entities are
    /// registered. A null array adds nothing.
    /// </summary>
    public void PopulateShotDefinitions(CameraShotDefinition[] shotDefinitions)
    {
        if (shotDefinitions != null)
        {
            for (int i = 0; i < shotDefinitions.Length; i++)
            {
                if (shotDefinitions[i].CouldBeValid(this.Owner, this.GalaxyEncounter.Entities))
                {
                    this.AddShotDefinition(shotDefinitions[i]);
                }
            }
        }
    }
    #endregion

    #region Phase editing
    /// <summary>
    /// Called once per phase report. The main loop relies on the base class's NextShot times, which
    /// SelectShot and OnPhaseEditingFailed move forward.
    /// </summary>
    public void ComputePhaseEditing(EncounterPhaseReport report)
    {
        // Extends the editing window by this phase's duration; shots already placed in earlier
        // phases keep their times.
        this.EditingEndTime += report.PhaseDuration;
        this.debugRunDebuggerForThePhase = false;
        // Must run before the weights are logged or any event is looked up, since every event
        // query reads realizationEvents.
        this.BuildRealizationEvents(report);

        if (this.debugRunDebuggerForThePhase)
        {
            this.Debug_LogPhaseContext(report);
        }

        // Sorts the types by weight and restarts at the heaviest, so each phase begins with the
        // most wanted type.
        this.ResetRealizationEventsToTrack();

        WeightedRealizationEventType eventTypeToTrack = this.GetRealizationEventTypeToTrack(this.realizationEventTypeToTrackIndex);
        // -1 means event lookups start at the first event in the list.
        int lastRealizationEventIndexFromTime = -1;
        bool loopEnd = false;

        if (this.debugRunDebuggerForThePhase)
        {
            this.Debug_LogShotSelectionStart();
            this.Debug_LogShotSelection_TrackEventTypeStart(eventTypeToTrack.EventName);
        }

        // Each pass either examines one more event of the current type or closes that type by
        // selecting a shot or moving on to the next type.
        while (this.NextShotPreferredStartTime < this.EditingEndTime)
        {
            // Test: No event to track anymore
            if (eventTypeToTrack == null)
            {
                // Running out of types means nothing could be selected, so the gap up to the phase
                // end is given to the last shot.
                this.OnPhaseEditingFailed();
                if (this.debugRunDebuggerForThePhase)
                {
                    this.Debug_LogShotSelectionFailed();
                }

                Encounter.LogWarning("The director can't finish to compute the phase editing because there is no available shot. This should not happen...", new object[0]);
                break;
            }

            // Realization event
            EncounterRealizationEvent realizationEvent = null;
            // The "Arena" type looks up no event, so realizationEvent stays null and shots are
            // checked without one.
            if (eventTypeToTrack.EventName != noEventType)
            {
                // Moves lastRealizationEventIndexFromTime to the event found, so the next pass
                // looks at the following event of the same type.
                realizationEvent = this.GetNextRealizationEventFromType(eventTypeToTrack.EventName, ref lastRealizationEventIndexFromTime);

                if (realizationEvent == null)
                {
                    loopEnd = true;
                }
            }

            // Test: no more realization event of this type left
            if (!loopEnd)
            {
                this.Debug_LogShotSelection_CheckEventStart(realizationEvent);

                // Returns true only for a real event type whose events are not yet too late, in
                // which case the loop moves on to the next event and keeps gathering candidates.
                // "Arena" always ends the type after one check.
                if (!this.BuildAvailableShots(eventTypeToTrack.EventName, realizationEvent, this.NextShotPreferredStartTime, this.NextShotEarlyStartTime, this.NextShotLateStartTime))
                {
                    loopEnd = true;
                }

                this.Debug_LogShotSelection_CheckEventEnd();
            }

            if (loopEnd)
            {
                // Candidates gathered from any of the type's events are compared together; any
                // candidate at all means a shot is placed.
                if (this.availableShots.Count > 0)
                {
                    // availableShots was sorted by BuildAvailableShots, so the first entry is the
                    // least recently and least often used shot, with ties broken by late-start
                    // ratio and then closeness to the preferred time.
                    int selectedShotIndex = 0;
                    CameraShotSelectionContext selectedShot = this.availableShots[selectedShotIndex];
                    this.SelectShot(selectedShot, eventTypeToTrack, selectedShot.AssociatedRealizationEvent);
                    // Restarts event lookups from the last event that starts by the new early
                    // start time, so events already covered by placed shots are skipped.
                    lastRealizationEventIndexFromTime = this.GetLastRealizationEventIndexFromTime(this.NextShotEarlyStartTime);

                    if (this.debugRunDebuggerForThePhase)
                    {
                        this.Debug_LogShotSelection_TrackEventTypeEnd();
                        this.Debug_LogMessage(string.Format("SELECTED SHOT: {0}", selectedShot.Definition.Name));
                        this.Debug_LogShotSelectionEnd();
                    }

                    // Weights changed in SelectShot, so the types are re-sorted and tracking
                    // restarts at the new heaviest type.
                    this.ResetRealizationEventsToTrack();
                    eventTypeToTrack = this.GetRealizationEventTypeToTrack(this.realizationEventTypeToTrackIndex);
                    if (this.debugRunDebuggerForThePhase && this.NextShotPreferredStartTime < this.EditingEndTime)
                    {
                        this.Debug_LogShotSelectionStart();
                        this.Debug_LogShotSelection_TrackEventTypeStart(eventTypeToTrack.EventName);
                    }

                    // Clearing here keeps candidates from the type just used out of the next
                    // selection.
                    this.availableShots.Clear();
                }
                else
                {
                    // This type gave no candidate, so the next lighter type is tried. Past the
                    // last type the lookup returns null, which sends the loop into the failure
                    // branch.
                    this.realizationEventTypeToTrackIndex++;
                    eventTypeToTrack = this.GetRealizationEventTypeToTrack(this.realizationEventTypeToTrackIndex);
                    lastRealizationEventIndexFromTime = this.GetLastRealizationEventIndexFromTime(this.NextShotEarlyStartTime);

                    if (this.debugRunDebuggerForThePhase)
                    {
                        this.Debug_LogShotSelection_TrackEventTypeEnd();
                        if (eventTypeToTrack != null)
                        {
                            this.Debug_LogShotSelection_TrackEventTypeStart(eventTypeToTrack.EventName);
                        }
                    }
                }


                // The event index for the type is kept, so the next pass continues from there.
                loopEnd = false;
            }
        }

        // Make sure there is no time gap before the end of the edited phase
        if (NextShotEarlyStartTime < this.EditingEndTime)
        {
            // Moving the early start to the phase end makes the next phase's editing start at this
            // boundary.
            NextShotEarlyStartTime = this.EditingEndTime;
        }

        if (debugRunDebuggerForThePhase)
        {
            Encounter.Log(this.debugReportBuilder.ToString(), new object[0]);
        }
    }
    #endregion

    /// <summary>
    /// After the base handling, event shots set one audio state group from their prerequisite event
    /// name. Each known name has its own state value, and other names fall back to a shared one.
    /// Shots without an event prerequisite leave the audio state as it is.
    /// </summary>
    protected override void OnCurrentShotChanged(CameraShot currentShot)
    {
        base.OnCurrentShotChanged(currentShot);

        IAudioService audioService = Services.GetService<IAudioService>();
        if (audioService != null)
        {
            CameraShotDefinition_EncounterEvent shotDef = currentShot.Definition as CameraShotDefinition_EncounterEvent;
            if (shotDef != null && shotDef.EventPrerequisite != null)
            {
                StaticString realizationEventName = shotDef.EventPrerequisite.RealizationEventName;
                if (realizationEventName == "Arrival")
                {
                    audioService.SetState(4061360477u, 13604068u);
                }
                else if (realizationEventName == "AttackStart")
                {
                    audioService.SetState(4061360477u, 4164941583u);
                }
                else if (realizationEventName == "Deployment")
                {
                    audioService.SetState(4061360477u, 4157008520u);
                }
                else if (realizationEventName == "ModulesDeployment")
                {
                    audioService.SetState(4061360477u, 3235502373u);
                }
                else if (realizationEventName == "Hit")
                {
                    audioService.SetState(4061360477u, 1116398592u);
                }
                else if (realizationEventName == "DestructionComplete")
                {
                    audioService.SetState(4061360477u, 4061943318u);
                }
                else
                {
                    audioService.SetState(4061360477u, 782826392u);
                }
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Repeated calls return at once after a disposing call has completed.
        if (this.disposed)
        {
            return;
        }
        base.Dispose(disposing);
        if (disposing)
        {
            foreach (List<Director_Encounter.CameraShotSelectionContext> contextsByEvent in this.shotsByRealizationEventName.Values)
            {
                contextsByEvent.Clear();
            }
            this.shotsByRealizationEventName.Clear();
            this.availableShots.Clear();
            for (int i = 0; i < this.realizationEvents.Count; i++)
            {
                // Realization events are disposed here as well, since BuildRealizationEvents only
                // disposes the previous phase's events when a new phase starts.
                this.realizationEvents[i].Dispose();
            }
            this.realizationEvents.Clear();
            if (this.realizationEventTypesToTrack != null)
            {
                this.realizationEventTypesToTrack.Clear();
            }
            this.realizationEventsConstructionList.Clear();
            // The flag is set only on the disposing path, so a non-disposing call can be followed
            // by a full one.
            this.disposed = true;
        }
    }

    /// <summary>
    /// Builds one weighted type for each realization event definition not marked IgnoredByDirector,
    /// each starting at its DefaultWeight. With no database the list stays empty, and the first
    /// lookup in ComputePhaseEditing returns null.
    /// </summary>
    private void InitRealizationEventTypesToTrack()
    {
        this.realizationEventTypesToTrack = new List<Director_Encounter.WeightedRealizationEventType>();
        IDatabase<RealizationEventDefinition> database = Databases.GetDatabase<RealizationEventDefinition>(false);
        if (database != null)
        {
            RealizationEventDefinition[] values = database.GetValues();
            for (int i = 0; i < values.Length; i++)
            {
                if (!values[i].IgnoredByDirector)
                {
                    this.realizationEventTypesToTrack.Add(new Director_Encounter.WeightedRealizationEventType(values[i], values[i].DefaultWeight));
                }
            }
        }
    }

    /// <summary>
    /// Places the chosen shot at the start time and late-start ratio stored in its context, passing
    /// the associated event, which is null for "Arena" shots. Then, for every tracked type T,
    /// T.Weight += selectedType's change listed for T. Example: selecting Arrival whose changes
    /// list Arrival -20 takes a weight of 10 down to -10, so other types come first after the next
    /// sort.
    /// </summary>
    private void SelectShot(Director_Encounter.CameraShotSelectionContext selectedShot, Director_Encounter.WeightedRealizationEventType realizationEventType, EncounterRealizationEvent realizationEvent)
    {
        CameraShot cameraShot = selectedShot.Definition.BuildCameraShot(selectedShot.StartTime, selectedShot.LateStartTimeRatio, this.AvailableTargets, new object[]
        {
            realizationEvent
        });
        base.AddCameraShot(cameraShot, selectedShot.StartTime);
        selectedShot.OnSelected();
        if (realizationEventType != null)
        {
            for (int i = 0; i < this.realizationEventTypesToTrack.Count; i++)
            {
                this.realizationEventTypesToTrack[i].Weight += realizationEventType.GetWeightChangeForRealizationEvent(this.realizationEventTypesToTrack[i].EventName);
            }
        }
    }

    /// <summary>
    /// Extends the last placed shot to cover the remaining time. Example: end 60, preferred start
    /// 52, last shot lasting 5 becomes 13. With no shots placed, nothing changes.
    /// </summary>
    private void OnPhaseEditingFailed()
    {
        if (base.Shots.Count > 0)
        {
            double timeToAdd = this.EditingEndTime - this.NextShotPreferredStartTime;
            base.Shots[base.Shots.Count - 1].SetDuration(base.Shots[base.Shots.Count - 1].Duration + timeToAdd);
            this.NextShotPreferredStartTime = this.EditingEndTime;
            this.NextShotEarlyStartTime = this.EditingEndTime;
        }
    }

    /// <summary>
    /// Unlike the array overload, every entry is registered without a CouldBeValid check.
    /// </summary>
    private void PopulateShotDefinitions(List<CameraShotDefinition> shotDefinitions)
    {
        if (shotDefinitions != null)
        {
            for (int i = 0; i < shotDefinitions.Count; i++)
            {
                this.AddShotDefinition(shotDefinitions[i]);
            }
        }
    }

    /// <summary>
    /// Each call adds a new context, even for a definition already registered, so duplicates get
    /// their own selection history.
    /// </summary>
    private void AddShotDefinition(CameraShotDefinition shotDefinition)
    {
        if (shotDefinition is CameraShotDefinition_EncounterEvent)
        {
            CameraShotDefinition_EncounterEvent eventShotDefinition = (CameraShotDefinition_EncounterEvent)shotDefinition;
            // Event shots without a prerequisite or an event name are not registered at all.
            if (eventShotDefinition.EventPrerequisite != null && eventShotDefinition.EventPrerequisite.RealizationEventName != null)
            {
                List<Director_Encounter.CameraShotSelectionContext> contextsByEvent = null;
                if (!this.shotsByRealizationEventName.TryGetValue(eventShotDefinition.EventPrerequisite.RealizationEventName, out contextsByEvent))
                {
                    contextsByEvent = new List<Director_Encounter.CameraShotSelectionContext>();
                    this.shotsByRealizationEventName.Add(eventShotDefinition.EventPrerequisite.RealizationEventName, contextsByEvent);
                }
                contextsByEvent.Add(new Director_Encounter.CameraShotSelectionContext(shotDefinition));
            }
        }
        else
        {
            // Any definition that is not an event shot is filed under "Arena".
            List<Director_Encounter.CameraShotSelectionContext> contextsByEvent = null;
            if (!this.shotsByRealizationEventName.TryGetValue(Director_Encounter.noEventType, out contextsByEvent))
            {
                contextsByEvent = new List<Director_Encounter.CameraShotSelectionContext>();
                this.shotsByRealizationEventName.Add(Director_Encounter.noEventType, contextsByEvent);
            }
            contextsByEvent.Add(new Director_Encounter.CameraShotSelectionContext(shotDefinition));
        }
    }

    /// <summary>
    /// Disposes the previous phase's events first, then walks every top-level instruction and its
    /// sub-instructions.
    /// </summary>
    private void BuildRealizationEvents(EncounterPhaseReport report)
    {
        for (int eventIndex = 0; eventIndex < this.realizationEvents.Count; eventIndex++)
        {
            this.realizationEvents[eventIndex].Dispose();
        }
        this.realizationEvents.Clear();
        for (int instructionIndex = 0; instructionIndex < report.Instructions.Count; instructionIndex++)
        {
            this.ParseReportInstruction(report.Instructions[instructionIndex]);
        }
        // Sorted by the events' own comparison. GetLastRealizationEventIndexFromTime and the
        // documented early break rely on this being start-time order.
        this.realizationEvents.Sort();
    }

    /// <summary>
    /// Finds the first event of the given type after referenceIndex and moves referenceIndex to it.
    /// Null, "Arena", an index below -1 or at or past the end, or no further match all return null
    /// and leave the index unchanged.
    /// </summary>
    private EncounterRealizationEvent GetNextRealizationEventFromType(StaticString realizationEventType, ref int referenceIndex)
    {
        if (realizationEventType == null || realizationEventType == Director_Encounter.noEventType)
        {
            return null;
        }
        if (this.realizationEvents == null)
        {
            return null;
        }
        if (referenceIndex < -1 || referenceIndex >= this.realizationEvents.Count)
        {
            return null;
        }
        for (int i = referenceIndex + 1; i < this.realizationEvents.Count; i++)
        {
            EncounterRealizationEvent encounterRealizationEvent = this.realizationEvents[i];
            if (encounterRealizationEvent.Name == realizationEventType)
            {
                referenceIndex = i;
                return encounterRealizationEvent;
            }
        }
        return null;
    }

    /// <summary>
    /// The early break assumes realizationEvents is in start-time order. Returns -1 both when the
    /// list is empty and when no event starts by the given time.
    /// </summary>
    private int GetLastRealizationEventIndexFromTime(double time)
    {
        // Example: start times 1, 3 and 8 with time 5 return 1, since the event at 8 stops the
        // scan.
        int result = -1;
        for (int i = 0; i < this.realizationEvents.Count; i++)
        {
            EncounterRealizationEvent encounterRealizationEvent = this.realizationEvents[i];
            if (encounterRealizationEvent.StartTime > time)
            {
                break;
            }
            result = i;
        }
        return result;
    }

    /// <summary>
    /// Out-of-range indexes return null instead of throwing; ComputePhaseEditing treats null as "no
    /// type left".
    /// </summary>
    private Director_Encounter.WeightedRealizationEventType GetRealizationEventTypeToTrack(int realizationEventNameIndex)
    {
        if (this.realizationEventTypesToTrack == null)
        {
            return null;
        }
        if (realizationEventNameIndex >= 0 && realizationEventNameIndex < this.realizationEventTypesToTrack.Count)
        {
            return this.realizationEventTypesToTrack[realizationEventNameIndex];
        }
        return null;
    }

    private void ResetRealizationEventsToTrack()
    {
        this.realizationEventTypeToTrackIndex = 0;
        // Sorting uses WeightedRealizationEventType.CompareTo, which puts the highest weight
        // first.
        this.realizationEventTypesToTrack.Sort();

        if (this.debugRunDebuggerForThePhase)
        {
            this.Debug_LogIndentLevel();
            this.debugReportBuilder.Append("Realization events weight:");
            Director_Encounter.debugReportIndentLevel++;
            for (int i = 0; i < this.realizationEventTypesToTrack.Count; i++)
            {
                this.Debug_LogIndentLevel();
                this.debugReportBuilder.Append(string.Format("{0}: {1}", this.realizationEventTypesToTrack[i].EventName, this.realizationEventTypesToTrack[i].Weight));
            }
            Director_Encounter.debugReportIndentLevel--;
            this.Debug_LogNewLine();
        }
    }

    /// <summary>
    /// Validates every shot registered for the type against the next-shot times and merges the
    /// valid ones into availableShots. Returns false when the type has no shots, when every shot
    /// reported TooLate, or when the type is "Arena"; true otherwise, meaning later events of this
    /// type are still worth checking.
    /// </summary>
    private bool BuildAvailableShots(StaticString realizationEventType, EncounterRealizationEvent realizationEvent, double nextShotPreferredStartTime, double nextShotEarlyStartTime, double nextShotLateStartTime)
    {
        List<Director_Encounter.CameraShotSelectionContext> contextsByEvent = null;
        if (!this.shotsByRealizationEventName.TryGetValue(realizationEventType, out contextsByEvent))
        {
            if (this.debugRunDebuggerForThePhase)
            {
                this.Debug_LogMessage("No available shot...");
            }
            return false;
        }

        if (contextsByEvent.Count == 0)
        {
            if (this.debugRunDebuggerForThePhase)
            {
                this.Debug_LogMessage("No available shot...");
            }
            return false;
        }

        // Starts with every tag set and ANDs in each shot's tags, so a tag remains only if every
        // evaluated shot reported it. Example: shots reporting TooLate and TooLate|another tag
        // leave just TooLate.
        CameraShotInvalidityTags resultTags = CameraShotInvalidityTags.All;
        for (int j = 0; j < contextsByEvent.Count; j++)
        {
            if (this.debugRunDebuggerForThePhase)
            {
                this.Debug_LogShotSelection_ShotEvaluationStart(contextsByEvent[j], realizationEvent);
            }
            CameraShotInvalidityTags invalidityTags = CameraShotInvalidityTags.None;
            double preferredStartTime = 0;
            float lateStartTimeRatio = 0;
            bool isValid = contextsByEvent[j].Definition.IsValid(nextShotPreferredStartTime, nextShotEarlyStartTime, nextShotLateStartTime, out preferredStartTime, out lateStartTimeRatio, out invalidityTags, this.AvailableTargets, this.targetsThatCanOccludeCameraVision, new object[]
            {
                realizationEvent
            });
            resultTags &= invalidityTags;

            if (!isValid)
            {
                if (this.debugRunDebuggerForThePhase)
                {
                    this.Debug_LogShotSelection_ShotEvaluationFailed(string.Format("Evaluation failed: {0}", invalidityTags));
                }
            }
            else
            {
                Director_Encounter.CameraShotSelectionContext shotSelectionContext = contextsByEvent[j];
                // Distance from the director's preferred start. Example: a shot that could start
                // at 12.5 when 10 is wanted scores 2.5; lower is better.
                float score = Mathf.Abs((float)(preferredStartTime - nextShotPreferredStartTime));
                // The class does not override Equals, so this matches the same context object. A
                // context already gathered from an earlier event of the type is updated only when
                // it now fits more closely.
                if (this.availableShots.Contains(shotSelectionContext))
                {
                    if (score < shotSelectionContext.Score)
                    {
                        shotSelectionContext.Reset(preferredStartTime, lateStartTimeRatio, score, realizationEvent);
                    }
                }
                else
                {
                    shotSelectionContext.Reset(preferredStartTime, lateStartTimeRatio, score, realizationEvent);
                    this.availableShots.Add(shotSelectionContext);
                }
                if (this.debugRunDebuggerForThePhase)
                {
                    this.Debug_LogMessage(string.Format("The shot is valid and could start at {0:000.00}", preferredStartTime));
                    this.Debug_LogShotSelection_ShotEvaluationEnd();
                }
            }
        }
        // Sorted by CameraShotSelectionContext.CompareTo so the caller can take the first entry.
        if (this.availableShots.Count > 1)
        {
            this.availableShots.Sort();
        }
        // If all shots are too late for this event, later events of the same type would be too.
        if ((resultTags & CameraShotInvalidityTags.TooLate) == CameraShotInvalidityTags.TooLate)
        {
            this.Debug_LogMessage("This event will appear too late. There is no need to test the following ones.");
            return false;
        }
        return realizationEventType != Director_Encounter.noEventType;
    }

    private void BuildRealizationEventFromReportInstruction(EncounterReportInstruction instruction)
    {
        // The instruction fills the shared construction list with candidate events for this
        // director and encounter.
        instruction.GetRealizationEvents(this, this.GalaxyEncounter, ref this.realizationEventsConstructionList);
        for (int insideInstructionIndex = 0; insideInstructionIndex < this.realizationEventsConstructionList.Count; insideInstructionIndex++)
        {
            EncounterRealizationEvent realizationEvent = this.realizationEventsConstructionList[insideInstructionIndex];
            // Events with neither an initiator nor a target are disposed and never enter
            // realizationEvents.
            if (realizationEvent.Initiator != null || realizationEvent.Target != null)
            {
                // Ids come from the instance-wide counter, in the order instructions are parsed.
                realizationEvent.Initialize(this.Owner, this.nextEventId++);
                this.realizationEvents.Add(realizationEvent);
            }
            else
            {
                realizationEvent.Dispose();
            }
        }
    }

    /// <summary>
    /// Depth first: an instruction's own events and side effects come before those of its
    /// sub-instructions, which are handled in list order.
    /// </summary>
    private void ParseReportInstruction(EncounterReportInstruction instruction)
    {
        this.BuildRealizationEventFromReportInstruction(instruction);
        this.ReportInstructionSpecificParsing(instruction);
        for (int i = 0; i < instruction.SubInstructions.Count; i++)
        {
            this.ParseReportInstruction(instruction.SubInstructions[i]);
        }
    }

    /// <summary>
    /// Besides events, two instruction kinds feed state back into encounter entities; other kinds
    /// are ignored here.
    /// </summary>
    private void ReportInstructionSpecificParsing(EncounterReportInstruction instruction)
    {
        EncounterReportInstruction_EntityStatus entityStatusInstruction = instruction as EncounterReportInstruction_EntityStatus;
        if (entityStatusInstruction != null)
        {
            IGalaxyEncounterEntity entity = null;
            if (this.GalaxyEncounter.TryGetValue(entityStatusInstruction.EntityEncounterGUID, out entity))
            {
                // The status is recorded as arriving at the instruction's start time. An unknown
                // GUID is skipped.
                entity.AddIncomingStatus(instruction.StartTime, entityStatusInstruction.EntityStatus);
            }
            return;
        }
        EncounterReportInstruction_PrepareAttack prepareAttack = instruction as EncounterReportInstruction_PrepareAttack;
        if (prepareAttack != null)
        {
            IGalaxyEncounterEntity weaponEntity = null;
            if (this.GalaxyEncounter.TryGetValue(prepareAttack.WeaponEncounterGUID, out weaponEntity))
            {
                GalaxyEncounterModule_Weapon weapon = weaponEntity as GalaxyEncounterModule_Weapon;
                if (weapon != null)
                {
                    // Only entities that are weapon modules get the line-of-sight index for the
                    // attack's action id.
                    weapon.AddIncomingLineOfSightIndexByActionId(prepareAttack.AssociatedActionId, prepareAttack.LineOfSightIndex);
                }
            }
            return;
        }
    }

    /// <summary>
    /// Writes every current realization event to the encounter log, one per line, in list order.
    /// </summary>
    private void DisplayRealizationEvents()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("Realization events\n");
        for (int i = 0; i < this.realizationEvents.Count; i++)
        {
            builder.Append(this.realizationEvents[i].ToString());
            builder.Append('\n');
        }
        Encounter.Log(builder.ToString(), new object[0]);
    }

    #region Structs
    /// <summary>
    /// Per-definition selection state. StartTime, LateStartTimeRatio, Score and
    /// AssociatedRealizationEvent hold the latest validation result, while SelectionCount and
    /// LastSelectionTime build up across selections.
    /// </summary>
    public class CameraShotSelectionContext : IComparable<CameraShotSelectionContext>
    {
        public CameraShotDefinition Definition
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to the shot's start time on each selection. It stays 0 for a context that has never
        /// been picked, which makes such contexts sort first.
        /// </summary>
        public double LastSelectionTime
        {
            get;
            private set;
        }

        public double StartTime
        {
            get;
            private set;
        }

        public float LateStartTimeRatio
        {
            get;
            private set;
        }

        public float Score
        {
            get;
            private set;
        }

        public int SelectionCount
        {
            get;
            private set;
        }

        public EncounterRealizationEvent AssociatedRealizationEvent
        {
            get;
            private set;
        }

        public CameraShotSelectionContext(CameraShotDefinition definition)
        {
            this.Definition = definition;
            this.StartTime = 0D;
            this.Score = 0F;
            this.LateStartTimeRatio = 0F;
            this.SelectionCount = 0;
        }

        /// <summary>
        /// Overwrites the latest validation result but keeps the selection history.
        /// </summary>
        public void Reset(double startTime, float lateStartTimeRatio, float score, EncounterRealizationEvent associatedRealizationEvent)
        {
            this.StartTime = startTime;
            this.LateStartTimeRatio = lateStartTimeRatio;
            this.Score = score;
            this.AssociatedRealizationEvent = associatedRealizationEvent;
        }

        /// <summary>
        /// Must run after the shot is placed, since it reads StartTime as the selection time.
        /// </summary>
        public void OnSelected()
        {
            this.SelectionCount++;
            this.LastSelectionTime = this.StartTime;
        }

        /// <summary>
        /// Ascending order by last selection time, then selection count, then late-start ratio,
        /// then score. Example: A last selected at 40 and B never selected (0) put B first; with
        /// equal times, fewer selections wins.
        /// </summary>
        public int CompareTo(CameraShotSelectionContext other)
        {
            int value = this.LastSelectionTime.CompareTo(other.LastSelectionTime);
            if (value == 0)
            {
                value = this.SelectionCount.CompareTo(other.SelectionCount);
                if (value == 0)
                {
                    value = this.LateStartTimeRatio.CompareTo(other.LateStartTimeRatio);
                    if (value == 0)
                    {
                        value = this.Score.CompareTo(other.Score);
                    }
                }
            }
            return value;
        }

        public override string ToString()
        {
            return string.Format("{0} selectionCount={1} lastSelectionTime={2}", this.Definition.Name, this.SelectionCount, this.LastSelectionTime);
        }
    }

    /// <summary>
    /// Event type with a mutable weight used to rank which type to track next.
    /// </summary>
    public class WeightedRealizationEventType : IComparable<Director_Encounter.WeightedRealizationEventType>
    {
        /// <summary>
        /// Starting weight, kept so DeltaWeight can report how far the current weight has drifted.
        /// </summary>
        private int baseWeight;

        public RealizationEventDefinition EventDefinition { get; private set; }

        public StaticString EventName
        {
            get
            {
                return this.EventDefinition.Name;
            }
        }

        public int Weight { get; set; }

        /// <summary>
        /// Example: starting at 10 and now at -10 gives -20.
        /// </summary>
        public int DeltaWeight
        {
            get
            {
                return this.Weight - this.baseWeight;
            }
        }

        public WeightedRealizationEventType(RealizationEventDefinition eventDefinition, int weight)
        {
            if (eventDefinition == null)
            {
                throw new ArgumentNullException("eventDefinition");
            }
            this.EventDefinition = eventDefinition;
            this.baseWeight = weight;
            this.Weight = weight;
        }

        /// <summary>
        /// Compares other to this, so sorting puts the higher weight first.
        /// </summary>
        public int CompareTo(Director_Encounter.WeightedRealizationEventType other)
        {
            return other.Weight.CompareTo(this.Weight);
        }

        /// <summary>
        /// Returns the change listed for the given name in this type's definition. Only the first
        /// matching entry counts, and a missing list or no match gives 0.
        /// </summary>
        public int GetWeightChangeForRealizationEvent(StaticString eventName)
        {
            if (this.EventDefinition.RealizationEventWeightChanges != null)
            {
                for (int i = 0; i < this.EventDefinition.RealizationEventWeightChanges.Length; i++)
                {
                    if (this.EventDefinition.RealizationEventWeightChanges[i].Name == eventName)
                    {
                        return this.EventDefinition.RealizationEventWeightChanges[i].WeightChange;
                    }
                }
            }
            return 0;
        }
    }
    #endregion
}
