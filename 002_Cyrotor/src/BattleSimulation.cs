using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>Implementation of the high level entity repository interface for a battle simulation.</summary>
public class BattleSimulation : IBattleSimulationEntityRepository, IBattleSimulationTargetHolder, IEncounterReportInstructionsContainer, IDisposable, IBattleSimulationEventController
{
  /// <summary>Invalid action identifier.</summary>
  public static readonly uint ActionIdInvalid = 0;

  /// <summary>Collection of <see cref="IBattleSimulationEntity"/> mapped with their encounter entity guid.</summary>
  private Dictionary<ulong, IBattleSimulationEntity> entitiesByGUID = new Dictionary<ulong, IBattleSimulationEntity>();

  /// <summary>New battle simulation entity guid.</summary>
  private ulong nextEncounterEntityGUID = (ulong)GameEntityGUID.Zero;

  /// <summary>Flags to indicate if the new entity guid has been reseted.</summary>
  private bool hasNextEncounterEntityGUIDBeenReseted;

  /// <summary>List of batlleship salvos to be destroyed at the end of the simulation frame.</summary>
  private List<BattleSimulationSalvo> destroyedSalvos = new List<BattleSimulationSalvo>();

  /// <summary>Collection of registered autonomous entities.</summary>
  private List<IBattleSimulationEntity> autonomousEntities = new List<IBattleSimulationEntity>();

  /// <summary>Buffer to store event types of an entity.</summary>
  private List<EncounterEventType> eventTypesBuffer = new List<EncounterEventType>();

  /// <summary>Collection of alive <see cref="IBattleSimulationTarget"/>.</summary>
  private List<IBattleSimulationTarget> aliveTargets = new List<IBattleSimulationTarget>();

  /// <summary>Collection of deactivated <see cref="IBattleSimulationTarget"/>.</summary>
  private List<IBattleSimulationTarget> deactivatedTargets = new List<IBattleSimulationTarget>();

  /// <summary>Collection of instructions for the simulation.</summary>
  private List<EncounterReportInstruction> instructions = new List<EncounterReportInstruction>();

  /// <summary>Collection of actives squadron matches.</summary>
  private List<SquadronMatch> squadronMatches = new List<SquadronMatch>();

  /// <summary>A map of event types mapped to interested entities.</summary>
  private Dictionary<int, List<IBattleSimulationEntity>> entitiesByEventTypes = new Dictionary<int, List<IBattleSimulationEntity>>();

  /// <summary> Read only collection of alive <see cref="IBattleSimulationTarget"/> for the <see cref="IBattleSimulationTargetHolder"/> interface.</summary>
  private ReadOnlyCollection<IBattleSimulationTarget> aliveTargetsAsReadOnly = null;

  /// <summary>Gets an <see cref="IEnumerable"/> over the targets.</summary>
  public ReadOnlyCollection<IBattleSimulationTarget> Targets
  {
    get
    {
      // Built once as a live read-only view over aliveTargets, so later additions and removals
      // show through without rebuilding.
      if (this.aliveTargetsAsReadOnly == null)
      {
        this.aliveTargetsAsReadOnly = this.aliveTargets.AsReadOnly();
      }
      return this.aliveTargetsAsReadOnly;
    }
  }

  /// <summary>Gets the last instruction start time.</summary>
  public double LastInstructionStartTime { get; private set; }

  /// <summary>
  /// List of filtered entities during an update.
  /// This list is shared to avoid garbage.
  /// </summary>
  private List<IEncounterEntity> filteredEntitiesList = new List<IEncounterEntity>();

  /// <summary>Assigned action id counter.</summary>
  private uint nextActionId = 1;

  /// <summary>Tokens of the planet score formula.</summary>
  private static object[] planetScoreFormulaTokens;

  /// <summary>Interpreter context of the planet score formula.</summary>
  private static InterpreterContext planetScoreInterpreterContext;

  /// <summary>Stroe if the object has been disposed.</summary>
  private bool disposed;

  /// <summary>Store if the simulation has been ignited (has started its first phase).</summary>
  private bool ignited;

  /// <summary>Store the status of the simulation execution.</summary>
  private bool battleHasToBeInterrupted;

  /// <summary>Event raised when an encounter event has been raised</summary>
  public event EventHandler<BattleSimulationEventRaisedEventArgs> EventRaised;

  /// <summary>
  /// Initializes a new instance of the battle simulation class
  /// </summary>
  /// <param name="phaseDurationPerFrame">The duration in seconds simulated during one frame, for the coroutine system.</param>
  public BattleSimulation(double phaseDurationPerFrame)
  {
    this.PhaseDurationPerFrame = phaseDurationPerFrame;
    this.Groups = null;
    // CurrentPhaseEndTime stays 0, so the first PhaseStart starts the first phase at time 0.
    this.CurrentPhaseStartTime = 0d;
  }

  /// <summary>Gets the encounter instance.</summary>
  public ServerEncounter ServerEncounter { get; private set; }

  /// <summary>Gets the battle effect controller.</summary>
  public BattleEffectController BattleEffectController { get; private set; }

  /// <summary>Gets the arena.</summary>
  public BattleSimulationArena Arena { get; private set; }

  /// <summary>Gets the simulation groups.</summary>
  public BattleSimulationGroup[] Groups { get; private set; }

  /// <summary>Gets the obstacles.</summary>
  public List<EncounterObstacleDefinition> Obstacles
  {
    get
    {
      // Null until Ignite creates the arena. CheckObstacleCollisions treats null as no collision.
      if (Arena == null)
      {
        return null;
      }

      return Arena.Obstacles;
    }
  }

  /// <summary>Gets the current phase definition.</summary>
  public EncounterPhaseDefinition CurrentPhaseDefinition { get; private set; }

  /// <summary>Gets or sets the duration duration in seconds simulated during one frame, for the coroutine system.</summary>
  public double PhaseDurationPerFrame { get; set; }

  /// <summary>Gets a flag indicating if the current phase is a battle one.</summary>
  public bool IsBattlePhase { get { return this.CurrentPhaseDefinition == null ? false : this.CurrentPhaseDefinition.IsBattlePhase; } }

  /// <summary>Gets teh current phase index.</summary>
  public int CurrentPhaseIndex { get { return ServerEncounter.EncounterController.CurrentPhaseIndex; } }

  /// <summary>Gets the delta time for every frame</summary>
  public float DeltaTime { get { return 0.1f; } }

  /// <summary>Gets the current simulation time.</summary>
  public double CurrentTime { get; private set; }

  /// <summary>Gets the current phase duration.</summary>
  public double CurrentPhaseDuration { get; private set; }

  /// <summary>Gets the current phase start time.</summary>
  public double CurrentPhaseStartTime { get; private set; }

  /// <summary>Gets the current phase end time.</summary>
  public double CurrentPhaseEndTime { get; private set; }

  /// <summary>Gets the durations of the encounter phases.</summary>
  public double[] PhasesDuration { get; private set; }

  /// <summary>Gets a flag indicating if the battle phase has to be interrupted.</summary>
  public bool BattleHasToBeInterrupted { get { return this.battleHasToBeInterrupted; } }

  /// <summary>Gets the random number generator.</summary>
  public Cyrotor.Utilities.Random Random { get; private set; }

  /// <summary>
  /// Check if a ray collides with at least one obstacle.
  /// Note that this check is specific to the encounter collision obstacle mechanic (ignore out of bounds or physical collisions).
  /// </summary>
  public static bool CheckObstacleCollisions(Vector3 rayStartingPosition, Vector3 rayDirection, float rayLength, List<EncounterObstacleDefinition> obstacles)
  {
    if (obstacles == null)
    {
      return false;
    }

    for (int i = 0; i < obstacles.Count; ++i)
    {
      EncounterObstacleDefinition obstacle = obstacles[i];
      Vector3 rayStartingToObstacleCenter = obstacle.Position - rayStartingPosition;
      float dotProduct = Vector3.Dot(rayDirection, rayStartingToObstacleCenter);
      // Obstacles whose centre lies behind the start, or level with it (dot product zero or less),
      // are skipped.
      if (dotProduct <= 0.0f)
      {
        continue;
      }

      // Closest point on the ray to the obstacle centre. The dot product is used as a distance
      // along the ray, so rayDirection is expected to be of unit length. A longer vector scales
      // the projection and the distances derived from it.
      Vector3 projection = rayStartingPosition + rayDirection * dotProduct;
      float projectionToObstacleCenterDist = Vector3.Distance(projection, obstacle.Position);
      // The ray line passes farther from the centre than the radius, so it misses. Passing at
      // exactly the radius still counts as a hit.
      if (projectionToObstacleCenterDist > obstacle.Radius)
      {
        continue;
      }

      // Example: start (0,0,0), direction (1,0,0), obstacle at (10,3,0) with radius 5. The dot
      // product is 10, the projection is (10,0,0), d = 3 and the half chord t0 = sqrt(25 - 9) = 4.
      // The hull is reached at 10 - 4 = 6, so any rayLength of 6 or more reports a collision.
      float obstacleRadiusSqrt = obstacle.Radius * obstacle.Radius;
      float sqrt = obstacleRadiusSqrt - (projectionToObstacleCenterDist * projectionToObstacleCenterDist); // sqrt(r² - d²)
      float t0 = Mathf.Sqrt(sqrt);
      float distanceToCollision = Vector3.Distance(projection, rayStartingPosition);
      float distanceToObstacleHullCollision = 0f;
      // The start is outside the sphere (squared distance to the centre at least r²), so the first
      // crossing is the entry point, t0 before the projection.
      if (rayStartingToObstacleCenter.sqrMagnitude >= obstacleRadiusSqrt)
      {
        distanceToObstacleHullCollision = distanceToCollision - t0;
      }
      else
      {
        // The start is inside the sphere, so the only crossing ahead is the exit point, t0 past
        // the projection.
        distanceToObstacleHullCollision = distanceToCollision + t0;
      }

      if (distanceToObstacleHullCollision <= rayLength)
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>Register a IBattleSimulationEntity instance.</summary>
  public void Register(IBattleSimulationEntity instance)
  {
    if (instance == null)
    {
      return;
    }

    // An entity whose GUID is already registered is ignored, even if it is a different instance.
    if (this.entitiesByGUID.ContainsKey(instance.EncounterEntityGUID))
    {
      return;
    }

    this.entitiesByGUID.Add(instance.EncounterEntityGUID, instance);
    // Shared buffer, cleared before each fill. A GetLinkedEventTypes that itself calls Register or
    // Unregister would overwrite it mid-loop.
    this.eventTypesBuffer.Clear();
    instance.GetLinkedEventTypes(ref this.eventTypesBuffer);
    for (int i = 0; i < this.eventTypesBuffer.Count; i++)
    {
      RegisterEntityForEventType(this.eventTypesBuffer[i], instance);
    }
  }

  /// <summary>Unregister a IBattleSimulationEntity instance.</summary>
  public void Unregister(IBattleSimulationEntity instance)
  {
    if (instance == null)
    {
      return;
    }

    if (this.entitiesByGUID.Remove(instance.EncounterEntityGUID) == false)
    {
      return;
    }

    // Only the event types returned by GetLinkedEventTypes are unsubscribed here.
    this.eventTypesBuffer.Clear();
    instance.GetLinkedEventTypes(ref this.eventTypesBuffer);
    for (int i = 0; i < this.eventTypesBuffer.Count; i++)
    {
      UnregisterEntityForEventType(this.eventTypesBuffer[i], instance);
    }
  }

  /// <summary>Try to get a IBattleSimulationEntity instance by its encounter entity GUID.</summary>
  public bool TryGetValue(GameEntityGUID guid, out IBattleSimulationEntity encounterEntity)
  {
    return this.entitiesByGUID.TryGetValue(guid, out encounterEntity);
  }

  /// <summary>Draw a new battle simulation entity guid.</summary>
  public ulong GenerateEncounterEntityGUID()
  {
    // Drawing a GUID before Ignite has reset the counter throws.
    if (this.hasNextEncounterEntityGUIDBeenReseted == false)
    {
      throw new Cyrotor.Diagnostics.Exception("The nextEncounterEntityGUID has not been reseted.");
    }

    // Pre-increment on a counter the reset already set to last + 1, so the first drawn GUID is
    // last + 2. Example: with 40 as the highest registered GUID, the first generated one is 42.
    // Squadron matches draw from this same counter.
    return ++this.nextEncounterEntityGUID;
  }

  /// <summary>Register a salvo that shall be distroyed at the end of the frame.</summary>
  public void AddDestroyedSalvo(BattleSimulationSalvo salvo)
  {
    this.destroyedSalvos.Add(salvo);
  }

  /// <summary>Register a new autonomous entity.</summary>
  public void RegisterAutonomousEntity(IBattleSimulationEntity entity)
  {
    // Duplicates are ignored, so the handler is never attached twice.
    if (this.autonomousEntities.Contains(entity))
    {
      return;
    }

    this.autonomousEntities.Add(entity);
    entity.StatusChanged += this.AutonomousEntity_StatusChanged;
  }

  /// <summary>Unregister an autonomous entity.</summary>
  public void UnregisterAutonomousEntity(IBattleSimulationEntity entity)
  {
    if (this.autonomousEntities.Remove(entity) == false)
    {
      return;
    }

    entity.StatusChanged -= this.AutonomousEntity_StatusChanged;
  }

  /// <summary>Register a battle action for an entity</summary>
  public void RegisterBattleActionForEntity(BattleSimulationEntity entity, BattleActionDefinition battleAction)
  {
    if (battleAction == null)
    {
      return;
    }

    // An action the entity already holds is not added twice.
    if (entity.BattleActions.Contains(battleAction))
    {
      return;
    }

    entity.AddBattleAction(battleAction);
    if (battleAction.EventPrerequisite != null)
    {
      RegisterEntityForEventType(battleAction.EventPrerequisite.EventType, entity);
    }
  }

  /// <summary>Register a battle action for an entity</summary>
  public void UnregisterBattleActionForEntity(BattleSimulationEntity entity, BattleActionDefinition battleAction)
  {
    if (battleAction == null)
    {
      return;
    }

    if (entity.RemoveBattleAction(battleAction) == true)
    {
      if (battleAction.EventPrerequisite != null)
      {

        // The subscription is kept while any remaining action still waits on the same event type.
        // Only the last such action removes it.
        for (int i = 0; i < entity.BattleActions.Count; i++)
        {
          if (entity.BattleActions[i].EventPrerequisite == null)
          {
            continue;
          }

          if (entity.BattleActions[i].EventPrerequisite.EventType == battleAction.EventPrerequisite.EventType)
          {
            return;
          }
        }

        UnregisterEntityForEventType(battleAction.EventPrerequisite.EventType, entity);
      }
    }
  }

  /// <summary>Register an encounter entity for a given low level encounter event type.</summary>
  private void RegisterEntityForEventType(EncounterEventType eventType, IBattleSimulationEntity entity)
  {
    int key = (int)eventType;
    if (this.entitiesByEventTypes.ContainsKey(key) == false)
    {
      // Lists are created on first use and never removed, even when emptied.
      this.entitiesByEventTypes.Add(key, new List<IBattleSimulationEntity>());
    }

    if (this.entitiesByEventTypes[key].Contains(entity) == false)
    {
      this.entitiesByEventTypes[key].Add(entity);
    }
  }

  /// <summary>Unregister an encounter entity for a given encounter event type.</summary>
  private void UnregisterEntityForEventType(EncounterEventType eventType, IBattleSimulationEntity entity)
  {
    int key = (int)eventType;
    if (this.entitiesByEventTypes.ContainsKey(key) == false)
    {
      return;
    }

    this.entitiesByEventTypes[key].Remove(entity);
  }

  /// <summary>Get the last encounter entity GUID.</summary>
  private ulong GetLastEncounterEntityGUID()
  {
    ulong lastGuidValue = (ulong)GameEntityGUID.Zero;
    // Stays at Zero when nothing is registered.
    foreach (GameEntityGUID guid in this.entitiesByGUID.Keys)
    {
      if ((ulong)guid > lastGuidValue)
      {
        lastGuidValue = guid;
      }
    }

    return lastGuidValue;
  }

  /// <summary>Ensure a start guid for the entities created during the simulation ignition.</summary>
  private void ResetNextEncounterEntityGUID(ulong lastEncounterEntityGUID)
  {
    this.nextEncounterEntityGUID = lastEncounterEntityGUID + 1;
    this.hasNextEncounterEntityGUIDBeenReseted = true;
  }

  /// <summary>Destroy registered salvos.</summary>
  private void PerformSalvoDestructions()
  {
    for (int i = 0; i < this.destroyedSalvos.Count; i++)
    {
      this.destroyedSalvos[i].Dispose();
    }

    this.destroyedSalvos.Clear();
  }

  /// <summary>Add a target into the internal lists hierarchy.</summary>
  public void AddTarget(IBattleSimulationTarget target)
  {
    // Alive and Inactive both count as alive. A target in any status other than these and
    // Deactivated is not tracked and gets no handler.
    if (target.Status == EncounterEntityStatus.Alive || target.Status == EncounterEntityStatus.Inactive)
    {
      this.aliveTargets.Add(target);
      target.StatusChanged += this.AliveTarget_StatusChanged;
    }
    else if (target.Status == EncounterEntityStatus.Deactivated)
    {
      this.deactivatedTargets.Add(target);
      target.StatusChanged += this.DeactivatedTarget_StatusChanged;
    }
  }

  /// <summary>Handle changes on the status of an alive instance.</summary>
  private void AliveTarget_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
  {
    IBattleSimulationTarget target = null;
    if (args.Entity is IBattleSimulationTarget)
    {
      target = args.Entity as IBattleSimulationTarget;
    }

    if (target == null)
    {
      return;
    }

    // A change to Alive or Inactive keeps the target in the alive list. Any other status takes it
    // out. Only Deactivated moves it to the other list. Any other new status leaves it in neither
    // list and unsubscribed.
    if (args.NewStatus == EncounterEntityStatus.Alive || args.NewStatus == EncounterEntityStatus.Inactive)
    {
      return;
    }

    if (this.aliveTargets.Remove(target) == true)
    {
      target.StatusChanged -= this.AliveTarget_StatusChanged;
    }

    if (args.NewStatus == EncounterEntityStatus.Deactivated)
    {
      this.deactivatedTargets.Add(target);
      target.StatusChanged += this.DeactivatedTarget_StatusChanged;
    }
  }

  /// <summary>Handle changes on the status of a deactivated instance.</summary>
  private void DeactivatedTarget_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
  {
    IBattleSimulationTarget target = null;
    if (args.Entity is IBattleSimulationTarget)
    {
      target = args.Entity as IBattleSimulationTarget;
    }

    if (target == null)
    {
      return;
    }

    if (this.deactivatedTargets.Remove(target) == true)
    {
      target.StatusChanged -= this.DeactivatedTarget_StatusChanged;
    }

    // Only a return to Alive puts the target back into the alive list.
    if (args.NewStatus == EncounterEntityStatus.Alive)
    {
      this.aliveTargets.Add(target);
      target.StatusChanged += this.AliveTarget_StatusChanged;
    }
  }

  /// <summary>Add a battle instruction.</summary>
  public void AddInstruction(EncounterReportInstruction instruction)
  {
    this.instructions.Add(instruction);
    // Tracks the start time of the most recently added instruction, not the latest one.
    this.LastInstructionStartTime = instruction.StartTime;
  }

  /// <summary>Squadron match creation API</summary>
  public SquadronMatch CreateSquadronMatch(SquadronMatchGroup.ContenderSetup contenderSetup1, SquadronMatchGroup.ContenderSetup contenderSetup2, SquadronMatch.MatchType type)
  {
    // Contenders from the same group, or a null contender, produce no match, no event and no
    // instruction.
    if (CanCreateMatchBetweenContenders(contenderSetup1.Contender, contenderSetup2.Contender) == false)
    {
      return null;
    }

    // Null for an unrecognised type. Nothing is then registered, raised or recorded, and null is
    // returned.
    SquadronMatch match = BuildSquadronMatchFromType(type);
    if (match != null)
    {
      match.RegisterContender(contenderSetup1.Contender, contenderSetup1.Role);
      match.RegisterContender(contenderSetup2.Contender, contenderSetup2.Role);
      // Both contenders are registered before Ignite. The match is listed for updates only after
      // igniting.
      match.Ignite(this);
      squadronMatches.Add(match);
      // Even if dispatched per match type, this event will be catched by battleship components.
      EncounterEventType eventType = EncounterEventType.Squadron_MatchCreated_Duel;
      switch (type)
      {
        case SquadronMatch.MatchType.Assault:
          eventType = EncounterEventType.Squadron_MatchCreated_Assault;
          break;
        case SquadronMatch.MatchType.Chase:
          eventType = EncounterEventType.Squadron_MatchCreated_Chase;
          break;
        case SquadronMatch.MatchType.Duel:
          eventType = EncounterEventType.Squadron_MatchCreated_Duel;
          break;
        default:
          break;
      }
      // Raised before the creation instruction is added, so instructions stored while the event is
      // handled come earlier in the report.
      RaiseBattleSimulationEvent(eventType, contenderSetup1.Contender, contenderSetup2.Contender);

      AddInstruction(new EncounterReportInstruction_CreateSquadronMatch(this.CurrentTime, match.MatchGUID, match.Type, match.Position,
        new SquadronMatchContenderSetup(contenderSetup1.Contender.EncounterEntityGUID, contenderSetup1.Contender.GroupEncounterGUID, contenderSetup1.Role),
        new SquadronMatchContenderSetup(contenderSetup2.Contender.EncounterEntityGUID, contenderSetup2.Contender.GroupEncounterGUID, contenderSetup2.Role),
        match.Leader));
    }

    return match;
  }

  /// <summary>Squadron match joining API</summary>
  public SquadronMatch GetSquadronMatchInvolvingContenders(SquadronMatchGroup.ContenderSetup contenderSetup1, SquadronMatchGroup.ContenderSetup contenderSetup2)
  {
    // Returns the first match holding both contenders with the given roles, or null.
    for (int i = 0; i < squadronMatches.Count; ++i)
    {
      SquadronMatch m = squadronMatches[i];
      if (m.ContainsContenderWithRole(contenderSetup1.Contender, contenderSetup1.Role))
      {
        if (m.ContainsContenderWithRole(contenderSetup2.Contender, contenderSetup2.Role))
        {
          return squadronMatches[i];
        }
      }
    }

    return null;
  }

  /// <summary>Squadron match query API</summary>
  public SquadronMatch GetSquadronMatchToReinforceAgainstContender(SquadronMatch.MatchType matchType, ISquadronMatchContender contender)
  {
    // Returns the first match of this type that is open to reinforcements and contains the
    // contender in any role.
    for (int i = 0; i < squadronMatches.Count; i++)
    {
      SquadronMatch m = squadronMatches[i];
      if(m.AcceptReinforcements == false)
      {
        continue;
      }
      if (m.Type != matchType)
      {
        continue;
      }
      if (m.ContainsContender(contender))
      {
        return squadronMatches[i];
      }
    }
    return null;
  }

  /// <summary>Squadron match joining API</summary>
  public void JoinSquadronMatch(SquadronMatch matchToJoin, SquadronMatchGroup.ContenderSetup contenderSetup)
  {
    // A null or invalid match is ignored silently and no instruction is recorded.
    if (matchToJoin == null || matchToJoin.IsValid == false)
    {
      return;
    }

    matchToJoin.RegisterContender(contenderSetup.Contender, contenderSetup.Role);
    AddInstruction(new EncounterReportInstruction_RegisterSquadronMatchContender(this.CurrentTime, matchToJoin.MatchGUID,
        new SquadronMatchContenderSetup(contenderSetup.Contender.EncounterEntityGUID, contenderSetup.Contender.GroupEncounterGUID, contenderSetup.Role)));
  }

  /// <summary>Meta formation management: registers a ship in the formation of a hero flotilla</summary>
  public void RegisterSquadronInMetaFormation(BattleSimulationModule_Squadron squadron, IEncounterEntity metaFormationOwner, SquadronMetaFormationRole roleInMetaFormation, bool initialMetaFormationForSquadron)
  {
    AddInstruction(new EncounterReportInstruction_RegisterSquadronInMetaFormation(this.CurrentTime, squadron, metaFormationOwner, roleInMetaFormation, initialMetaFormationForSquadron));
  }

  /// <summary>Meta formation management: unregisters a ship from the formation of a hero flotilla</summary>
  public void UnregisterSquadronFromMetaFormation(BattleSimulationModule_Squadron squadron, IEncounterEntity metaFormationOwner)
  {
    AddInstruction(new EncounterReportInstruction_UnregisterSquadronFromMetaFormation(this.CurrentTime, squadron, metaFormationOwner));
  }

  /// <summary>Allow to generate action ids (used by bet effect controller and encounter report provider)</summary>
  public uint GenerateActionId()
  {
    // Post-increment, so the first id is 1 and 0 stays ActionIdInvalid. After uint.MaxValue the
    // counter wraps to 0.
    return this.nextActionId++;
  }

  /// <summary>Dispose method. Can be called to clear any containers. The object is not usable.</summary>
  public void Dispose()
  {
    this.Dispose(true);
  }

  public int RandomRange(int min, int max)
  {
    if (this.Random == null)
    {
      // Before Ignite creates Random, min is returned.
      return min;
    }

    // max is exclusive. The same encounter id with the same call order gives the same values.
    // System.Random.Next throws when min is greater than max.
    return this.Random.Next(min, max);
  }

  /// <summary>Draw a random float between min and max.</summary>
  public float RandomRange(float min, float max)
  {
    if (this.Random == null)
    {
      return min;
    }

    // Result in [min, max). min greater than max is not rejected.
    return (float)this.Random.NextDouble() * (max - min) + min;
  }

  /// <summary>Clamps the given duration according to the global delta time.</summary>
  public float ClampDurationAccordingToDeltaTime(float durationToClamp)
  {
    // Compute the number of frames that will last.
    int frameCount = Mathf.CeilToInt(durationToClamp / this.DeltaTime);
    // Example: 0.25 s needs ceil(2.5) = 3 steps, giving 0.3. Zero stays 0, and negative values
    // round toward zero: -0.25 becomes -0.2.
    return frameCount * this.DeltaTime;
  }

  /// <summary>Begin the simulation. To be called before the iteartions on the phases.</summary>
  public IEnumerator Ignite(ServerEncounter serverEncounter)
  {
    this.ServerEncounter = serverEncounter;
    Encounter.AssertNotNull(this.ServerEncounter);
    Encounter encounter = this.ServerEncounter.GetEncounter();
    Encounter.AssertNotNull(encounter);

    Encounter.Log("Begin encounter simulation ignition {0}", Time.frameCount);

    this.BattleEffectController = new BattleEffectController(this);
    // Seeded by the encounter id before any sub-ignition, so the arena and the groups draw from
    // one repeatable sequence.
    this.Random = new Cyrotor.Utilities.Random(serverEncounter.GetEncounterId());

    this.Arena = new BattleSimulationArena();
    yield return this.Arena.Ignite(this, encounter.Arena);
    this.Register(this.Arena);

    int activeGroupsCount = 0;
    // Two passes: the first sizes the array, the second ignites. Both must use the same role
    // filter, or the array gets an index out of range or null slots.
    for (int i = 0; i < encounter.Groups.Length; i++)
    {
      if (encounter.Groups[i].Role == EncounterGroupRole.Spectator || encounter.Groups[i].Role == EncounterGroupRole.Undefined)
      {
        continue;
      }

      activeGroupsCount++;
    }

    this.Groups = new BattleSimulationGroup[activeGroupsCount];
    int groupIndex = 0;
    for (int i = 0; i < encounter.Groups.Length; i++)
    {
      if (encounter.Groups[i].Role == EncounterGroupRole.Spectator || encounter.Groups[i].Role == EncounterGroupRole.Undefined)
      {
        continue;
      }

      this.Groups[groupIndex] = new BattleSimulationGroup();
      yield return this.Groups[groupIndex].Ignite(this, encounter.Groups[i]);
      this.Register(this.Groups[groupIndex]);
      // These handlers are detached in Dispose.
      this.Groups[groupIndex].DestructionComplete += this.BattleSimulationGroup_DestructionComplete;
      this.Groups[groupIndex].StatusChanged += this.BattleSimulationGroup_StatusChanged;
      groupIndex++;
    }

    // Runs after the arena and every group are registered, so generated GUIDs start above every
    // GUID known at that point.
    this.ResetNextEncounterEntityGUID(this.GetLastEncounterEntityGUID());

    this.ignited = true;
    Encounter.Log("End encounter simulation ignition {0}", Time.frameCount);
  }

  /// <summary>Begin the battle.</summary>
  public IEnumerator BattleStart()
  {
    if (!this.ignited)
    {
      throw new Cyrotor.Diagnostics.Exception("The encounter simulation has not been ignited.");
    }

    double totalBattlePhaseDuration = 0.0;
    double battlePhaseStartTime = 0.0;
    double encounterDuration = 0.0;
    bool battlePhaseStartTimeComputed = false;
    // One duration per phase, in sequence order, indexed later by CurrentPhaseIndex.
    this.PhasesDuration = new double[this.ServerEncounter.EncounterController.EncounterSequenceDefinition.Phases.Length];
    for (int i = 0; i < this.PhasesDuration.Length; ++i)
    {
      EncounterPhaseDefinition phaseDefinition = this.ServerEncounter.EncounterController.EncounterSequenceDefinition.Phases[i];
      double phaseDuration = phaseDefinition.Duration;
      // A negative duration marks a phase sized by spawning. Computing it walks Groups, so Ignite
      // must have run, which the check above ensures.
      if (phaseDuration < 0.0)
      {
        phaseDuration = this.GetSpawningDuration();
      }

      this.PhasesDuration[i] = phaseDuration;

      // Example: durations [spawning computed as 12, 5, 60 battle, 30 battle] give a battle start
      // of 17 and a total battle duration of 90. Battle phases after the first are summed even
      // when a non-battle phase lies between them.
      if (phaseDefinition.IsBattlePhase)
      {
        if (!battlePhaseStartTimeComputed)
        {
          // The battle phase start time is the sum of the previous phases durations.
          battlePhaseStartTime = encounterDuration;
          battlePhaseStartTimeComputed = true;
        }

        totalBattlePhaseDuration += phaseDuration;
      }

      encounterDuration += phaseDuration;
    }

    // Send the encounter phases duration to the server encounter to update the visualization timing.
    OrderSetEncounterPhasesDuration order = new OrderSetEncounterPhasesDuration(this.ServerEncounter.EncounterGUID, this.PhasesDuration, battlePhaseStartTime, totalBattlePhaseDuration);
    // Posted once, before the BattleStart event is raised.
    this.ServerEncounter.PostOrder(order, true);

    this.RaiseBattleSimulationEvent(EncounterEventType.BattleStart, null, null, null, true);
    yield break;
  }

  /// <summary>End the battle.</summary>
  public IEnumerator BattleEnd()
  {
    if (!this.ignited)
    {
      throw new Cyrotor.Diagnostics.Exception("The encounter simulation has not been ignited.");
    }

    this.RaiseBattleSimulationEvent(EncounterEventType.BattleEnd, null, null, null, true);
    yield break;
  }

  /// <summary>Begin a specific phase.</summary>
  public IEnumerator PhaseStart(EncounterPhaseDefinition phaseDefinition, bool isLastPhase)
  {
    if (!this.ignited)
    {
      throw new Cyrotor.Diagnostics.Exception("The encounter simulation has not been ignited.");
    }

    // Update groups play status modifier.
    this.ActivatePlayStatusModifierForPhase(this.CurrentPhaseIndex);

    // Trigger a PhaseStart event.
    this.RaiseBattleSimulationEvent(EncounterEventType.PhaseStart, null, null, null, true);

    // Update times.
    this.CurrentPhaseStartTime = this.CurrentPhaseEndTime;
    // PhasesDuration is filled by BattleStart, which must run before the first phase. A spawning
    // phase reads the computed spawning duration stored there, not its negative definition value.
    this.CurrentPhaseDuration = this.PhasesDuration[this.CurrentPhaseIndex];
    // The end is measured from CurrentTime, which after an interrupted battle phase lies before
    // the previous planned end.
    this.CurrentPhaseEndTime = this.CurrentTime + this.CurrentPhaseDuration;

    // Ask to the spawning system to spawn the alliance entities until the phase end time.
    if (phaseDefinition.Duration < 0.0)
    {
      // A phase with a negative definition duration passes -1 as the spawn end time instead of
      // CurrentPhaseEndTime.
      this.Spawn(-1.0);
    }
    else
    {
      this.Spawn(this.CurrentPhaseEndTime);
    }

    // Set only after spawning. PhaseEnd clears it, so during Spawn CurrentPhaseDefinition is still
    // null and IsBattlePhase reads false.
    this.CurrentPhaseDefinition = phaseDefinition;
    // Groups start first, then autonomous entities, then the arena. PhaseUpdate and PhaseEnd keep
    // the same order.
    for (int i = 0; i < this.Groups.Length; ++i)
    {
      // Delegate the phase start of each group.
      this.Groups[i].PhaseStart(this);
    }

    for (int i = 0; i < this.autonomousEntities.Count; i++)
    {
      // Delegate the phase start of each autonomous entity.
      this.autonomousEntities[i].PhaseStart(this);
    }

    this.Arena.PhaseStart(this);
    yield break;
  }

  /// <summary>Update the encounter simulation during a phase.</summary>
  public IEnumerator PhaseUpdate(EncounterPhaseDefinition phaseDefinition)
  {
    if (!this.ignited)
    {
      throw new Cyrotor.Diagnostics.Exception("The encounter simulation has not been ignited.");
    }

    float accumulatedDuration = 0f;
    float phaseRealDuration = 0f;
    // Fixed step loop. Each pass advances the simulation by DeltaTime (0.1 s) whatever the real
    // frame time, so results depend only on the phase timings and the seeded Random.
    while (this.CurrentTime < this.CurrentPhaseEndTime)
    {
      // Increments time.
      this.CurrentTime += this.DeltaTime;
      phaseRealDuration += this.DeltaTime;
      // The last step is clamped so time lands exactly on the phase end. Example: a phase from 0
      // to 2.05 runs 21 steps, and the last moves time from about 2.0 to 2.05 rather than 2.1.
      // phaseRealDuration is not clamped and counts whole steps.
      if (this.CurrentTime > this.CurrentPhaseEndTime)
      {
        this.CurrentTime = this.CurrentPhaseEndTime;
      }

      // Set to the step time even when no instruction is added during this step.
      this.LastInstructionStartTime = this.CurrentTime;

      // Update the battle effect controller.
      this.BattleEffectController.UpdateActiveBattleEffects(this);

      // In the first pass on simulations we delegate the phase update to the groups,
      // because some of them are spawning entities, or starting to engage target.
      for (int i = 0; i < this.Groups.Length; ++i)
      {
        this.Groups[i].PhaseUpdate(this);
      }

      // Groups update outside this block, so an exception there ends the coroutine. An exception
      // from an autonomous entity or a match is only logged, and the rest of those updates are
      // skipped for this step. The arena update and salvo destruction still run.
      try
      {
        // Then we delegate the phase update to the autonomous entities.
        for (int i = 0; i < this.autonomousEntities.Count; i++)
        {
          this.autonomousEntities[i].PhaseUpdate(this);
        }

        // Manage squadron matches
        for (int i = this.squadronMatches.Count - 1; i >= 0; i--)
        {
          // The loop runs backwards because ReleaseSquadronMatch removes the current entry. A
          // forward loop would step over the match that slides into its slot.
          if (this.squadronMatches[i].Update(this) == false)
          {
            this.ReleaseSquadronMatch(this.squadronMatches[i]);
          }
        }
      }
      catch (System.Exception e)
      {
        Encounter.LogWarning(e.ToString());
      }

      this.Arena.PhaseUpdate(this);

      // Salvos queued by AddDestroyedSalvo during this step are disposed after every participant
      // has updated. This also happens on the step that interrupts the battle.
      this.PerformSalvoDestructions();

      // Interruption only ends battle phases; other phases run to their end whatever the flag. The
      // flag is never cleared, so once it is set, every later battle phase stops after its first
      // step.
      if (phaseDefinition.IsBattlePhase && this.battleHasToBeInterrupted)
      {
        // The phase duration becomes the simulated time actually elapsed, counted in whole steps.
        // CurrentTime stays at the interruption point instead of being moved to the planned end.
        this.CurrentPhaseDuration = phaseRealDuration;
        yield break;
      }

      // Control returns to the coroutine runner once PhaseDurationPerFrame seconds of simulated
      // time have accumulated. Example: with 1.0, about ten steps run per frame. With 0.1 or less,
      // zero included, it yields after every step.
      accumulatedDuration += this.DeltaTime;
      if (accumulatedDuration >= this.PhaseDurationPerFrame)
      {
        accumulatedDuration = 0;
        yield return null;
      }
    }

    // Pins time to the phase end after a normal run, including when the loop did not run at all.
    this.CurrentTime = this.CurrentPhaseEndTime;
  }

  /// <summary>Ends a phase.</summary>
  public IEnumerator PhaseEnd(EncounterPhaseDefinition phaseDefinition)
  {
    if (!this.ignited)
    {
      throw new Cyrotor.Diagnostics.Exception("The encounter simulation has not been ignited.");
    }

    this.RaiseBattleSimulationEvent(EncounterEventType.PhaseEnd, null, null, null, true);
    for (int i = 0; i < this.Groups.Length; ++i)
    {
      this.Groups[i].PhaseEnd(this);
    }

    for (int i = 0; i < this.autonomousEntities.Count; i++)
    {
      this.autonomousEntities[i].PhaseEnd(this);
    }

    this.Arena.PhaseEnd(this);

    this.DeactivatePlayStatusModifierAfterPhase(this.CurrentPhaseIndex);

    this.CurrentPhaseDefinition = null;
    yield break;
  }

  /// <summary>Start the last phase.</summary>
  public void LastPhaseStart()
  {
    this.RaiseBattleSimulationEvent(EncounterEventType.LastPhaseStart, null, null, null, true);
    // End status is computed after the LastPhaseStart event and before the healing events, so
    // healing handlers see the relative deltas and the LastSurvivor descriptor.
    this.ComputeEndBattleStatus();

    this.RaiseBattleSimulationEvent(EncounterEventType.Healing_Prepare, null, null, null, true);
    this.RaiseBattleSimulationEvent(EncounterEventType.Healing, null, null, null, true);
    this.RaiseBattleSimulationEvent(EncounterEventType.BattleFinalization, null, null, null, true);
  }

  /// <summary>Populate an encounter report with the internal instructions.</summary>
  public void FillEncounterReport(EncounterPhaseReport report)
  {
    report.SetPhaseDuration(this.CurrentPhaseDuration);
    for (int i = 0; i < this.instructions.Count; i++)
    {
      report.AddInstruction(this.instructions[i]);
    }

    // The list is drained, so each report receives only the instructions added since the previous
    // call.
    this.instructions.Clear();
  }

  /// <summary>Raise an event.</summary>
  public void RaiseBattleSimulationEvent(EncounterEventType eventType, IBattleSimulationEntity initiator, IBattleSimulationEntity target, IEncounterReportInstructionsContainer instructionsContainer = null, bool generateEventInstruction = false, uint associatedActionId = 0)
  {
    IEncounterReportInstructionsContainer instructionContainer = instructionsContainer;
    // Without an explicit container, the instruction goes into this simulation's own list.
    if (instructionContainer == null)
    {
      instructionContainer = this;
    }

    BattleSimulationEvent bEvent = new BattleSimulationEvent(eventType, initiator, target, this.CurrentTime, instructionContainer, generateEventInstruction, associatedActionId);

    // Forward events only to registered entities
    List<IBattleSimulationEntity> entityList;
    int eventTypeKey = (int)eventType;
    // Registered entities are served first, then external EventRaised subscribers. The associated
    // instruction is read only after all of them have run.
    if (this.entitiesByEventTypes.ContainsKey(eventTypeKey))
    {
      entityList = this.entitiesByEventTypes[eventTypeKey];
      // Count is re-read on each pass, so entities registered for this type during dispatch are
      // notified in the same call.
      for (int i = 0; i < entityList.Count; ++i)
      {
        entityList[i].OnBattleSimulationEventRaised(this, bEvent);
      }
    }

    // Forward the event to external processor
    if (this.EventRaised != null)
    {
      this.EventRaised(this, new BattleSimulationEventRaisedEventArgs(bEvent));
    }

    // Register the encounter report instruction associated to the battle simulation event.
    if (bEvent.AssociatedInstruction != null)
    {
      instructionContainer.AddInstruction(bEvent.AssociatedInstruction);
    }

    // The event is disposed as soon as dispatch ends, so handlers should not keep it.
    bEvent.Dispose();
  }

  /// <summary>Launches a battle effect context of an action from a specifc entity.</summary>
  public void LaunchBattleAction(BattleActionDefinition battleAction, IBattleSimulationEntity actionOwner, BattleSimulationEvent activationEvent, PrerequisiteContext actionPrerequisiteContext)
  {
    // Launch one effect application for each definition in the battle action.
    for (int effectApplicationIndex = 0; effectApplicationIndex < battleAction.EffectApplicationContexts.Length; ++effectApplicationIndex)
    {
      BattleEffectApplicationContextDefinition effectApplicationContextDefinition = battleAction.EffectApplicationContexts[effectApplicationIndex];
      bool check = true;
      if (effectApplicationContextDefinition.Prerequisites != null)
      {
        for (int i = 0; i < effectApplicationContextDefinition.Prerequisites.Length; i++)
        {
          if (!effectApplicationContextDefinition.Prerequisites[i].Check(actionPrerequisiteContext))
          {
            check = false;
            break;
          }
        }
      }

      if (check == false)
      {
        continue;
      }

      // Get the filtered targets of the effect application holder. 
      // FOR ONE TARGET
      foreach (IBattleSimulationEntity target in effectApplicationContextDefinition.GetFilteredTargets(actionOwner, activationEvent))
      {
        // SECOND LAUNCH ON THE TARGET
        // Launch each battle effect definition for the given target
        for (int battleEffectIndex = 0; battleEffectIndex < effectApplicationContextDefinition.BattleEffects.Length; ++battleEffectIndex)
        {
          this.BattleEffectController.LaunchBattleEffect(effectApplicationContextDefinition.BattleEffects[battleEffectIndex], actionOwner, activationEvent.Initiator, target, activationEvent.Target, activationEvent.StartTime, activationEvent);
        }
      }
    }
  }

  /// <summary>Get the preferred target for a flotilla</summary>
  public BattleSimulationFlotilla GetFlotillaPreferredTarget(BattleSimulationFlotilla flotilla)
  {
    if (flotilla == null)
    {
      return null;
    }

    Encounter encounter = this.ServerEncounter.GetEncounter();
    if (encounter == null)
    {
      return null;
    }

    EncounterEntity entity = null;
    if (encounter.TryGetValue(flotilla.EncounterEntityGUID, out entity))
    {
      EncounterFlotilla encounterFlotillaOpponent = encounter.GetFlotillaOpponent(entity as EncounterFlotilla);
      if (encounterFlotillaOpponent == null)
      {
        return null;
      }

      IBattleSimulationEntity opponentEntity = null;
      this.TryGetValue(encounterFlotillaOpponent.EncounterEntityGUID, out opponentEntity);
      return opponentEntity as BattleSimulationFlotilla;
    }

    return null;
  }

  /// <summary>Get the list of possible targets for a flotilla</summary>
  public void GetFlotillaAlternativeTargets(BattleSimulationFlotilla flotilla, ref List<BattleSimulationFlotilla> result)
  {
    // A null list is created. An existing list is appended to, not cleared.
    if (result == null)
    {
      result = new List<BattleSimulationFlotilla>();
    }

    BattleSimulationGroup flotillaGroup = null;
    IBattleSimulationEntity entity = null;
    if (!TryGetValue(flotilla.GroupEncounterGUID, out entity))
    {
      return;
    }
    flotillaGroup = entity as BattleSimulationGroup;
    // Search among other group
    for (int i = 0; i < Groups.Length; ++i)
    {
      BattleSimulationGroup group = Groups[i];
      // Only groups of a different role are searched. The flotilla's own group must be registered
      // as a BattleSimulationGroup.
      if (group.Role != flotillaGroup.Role)
      {
        for (int j = 0; j < group.Flotillas.Length; j++)
        {
          BattleSimulationFlotilla targetFlotilla = group.Flotillas[j];
          if (targetFlotilla.Status != EncounterEntityStatus.Alive)
          {
            continue;
          }

          // Flotilla index + 1 or -1
          if (Mathf.Abs(flotilla.FlotillaIndex - targetFlotilla.FlotillaIndex) == 1)
          {
            result.Add(targetFlotilla);
          }
        }
      }
    }
  }

  /// <summary>Handle AutonomousEntity_StatusChanged events</summary>
  private void AutonomousEntity_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
  {
    if (args.NewStatus == EncounterEntityStatus.Destroyed)
    {
      // A destroyed entity is dropped from the list and its handler detached.
      this.UnregisterAutonomousEntity(args.Entity);
    }
  }

  /// <summary>Compute the duration in seconds of the spawning process for all the flotillas and ships.</summary>
  private double GetSpawningDuration()
  {
    // Registry values are read on every call, so a changed value applies from the next call.
    double flotillaInterval = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBetweenFlotillaArrivals");
    double shipInterval = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBetweenShipArrivals");
    double shipArrivalDuration = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/ShipArrivalDuration");
    double hullDeploymentDelay = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBeforeHullDeployment");
    double modulesDeploymentDelay = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBeforeModulesDeployment");
    double modulesDeploymentDuration = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/ModulesDeploymentDuration");
    // Floor for the result. With no groups, or only groups reporting less, a spawning phase still
    // lasts 0.1 s, one step. The float literal widens to about 0.1000000015.
    double maxDuration = 0.1f;
    BattleSimulation.ShipSpawnParameters parameters = new BattleSimulation.ShipSpawnParameters(shipInterval, shipArrivalDuration, hullDeploymentDelay, modulesDeploymentDelay, modulesDeploymentDuration);
    for (int i = 0; i < this.Groups.Length; ++i)
    {
      double groupDuration = this.Groups[i].GetSpawningDuration(this, flotillaInterval, parameters);
      if (groupDuration > maxDuration)
      {
        maxDuration = groupDuration;
      }
    }

    return maxDuration;
  }

  /// <summary>Spawn the first campaign flotilla and the alliance ones until the spawnEndTime.</summary>
  private void Spawn(double spawnEndTime)
  {
    double flotillaInterval = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBetweenFlotillaArrivals");
    double shipInterval = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBetweenShipArrivals");
    double shipArrivalDuration = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/ShipArrivalDuration");
    double hullDeploymentDelay = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBeforeHullDeployment");
    double modulesDeploymentDelay = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/DelayMaxBeforeModulesDeployment");
    double modulesDeploymentDuration = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<double>("Gameplay/Encounter/Realization/ModulesDeploymentDuration");
    BattleSimulation.ShipSpawnParameters parameters = new BattleSimulation.ShipSpawnParameters(shipInterval, shipArrivalDuration, hullDeploymentDelay, modulesDeploymentDelay, modulesDeploymentDuration);
    float attackerDelay = 0f;
    BattleSimulationGroup attackerGroup = null;
    BattleSimulationGroup defenderGroup = null;
    // If several groups share the Attacker or Defender role, the last one in Groups is used for
    // the arrival sequence check.
    for (int i = 0; i < this.Groups.Length; i++)
    {
      if (this.Groups[i].Role == EncounterGroupRole.Attacker)
      {
        attackerGroup = this.Groups[i];
      }
      else if (this.Groups[i].Role == EncounterGroupRole.Defender)
      {
        defenderGroup = this.Groups[i];
      }
    }

    // The arrival delay needs both an attacker and a defender. The first valid definition in
    // database order wins and later ones are ignored.
    if (attackerGroup != null && defenderGroup != null)
    {
      // Attacker's flotilla specific arrival sequences behaviors prepare attacker arrival data, delay the attacker's flotilla bg arrival timer.
      IDatabase<EncounterArrivalSequenceDefinition> arrivalSequenceDatabase = Databases.GetDatabase<EncounterArrivalSequenceDefinition>(false);
      if (arrivalSequenceDatabase != null)
      {
        EncounterArrivalSequenceDefinition[] definitions = arrivalSequenceDatabase.GetValues();
        for (int i = 0; i < definitions.Length; i++)
        {
          if (definitions[i].IsSequenceValid(attackerGroup.PrerequisiteContext, defenderGroup.PrerequisiteContext))
          {
            attackerDelay = definitions[i].AttackerArrivalDelay;
            break;
          }
        }
      }
    }

    // Only Attacker groups get the delay. Defenders and any other role spawn without one.
    for (int i = 0; i < this.Groups.Length; i++)
    {
      if (this.Groups[i].Role == EncounterGroupRole.Attacker)
      {
        this.Groups[i].SpawnFlotillas(this, attackerDelay, flotillaInterval, parameters, spawnEndTime);
      }
      else
      {
        this.Groups[i].SpawnFlotillas(this, 0f, flotillaInterval, parameters, spawnEndTime);
      }
    }
  }

  /// <summary>Handle PlayStatusModifier activation for a phase at a given index.</summary>
  private void ActivatePlayStatusModifierForPhase(int phaseIndex)
  {
    for (int i = 0; i < this.Groups.Length; i++)
    {
      this.Groups[i].ActivatePlayStatusModifierForPhase(this, phaseIndex);
    }
  }

  /// <summary>Handle PlayStatusModifier deactivation after a phase at a given index.</summary>
  private void DeactivatePlayStatusModifierAfterPhase(int phaseIndex)
  {
    for (int i = 0; i < this.Groups.Length; i++)
    {
      this.Groups[i].DeactivatePlayStatusModifierAfterPhase(this, phaseIndex);
    }
  }

  /// <summary>Helper for getting the sum of the same property on all contenders</summary>
  private float GetActiveGroupsSumPropertyValue(Cyrotor.StaticString propertyName)
  {
    float sum = 0f;

    for (int i = 0; i < this.Groups.Length; i++)
    {
      if (this.Groups[i].Role != EncounterGroupRole.Attacker && this.Groups[i].Role != EncounterGroupRole.Defender)
      {
        continue;
      }

      sum += this.Groups[i].GetPropertyValue(propertyName);
    }

    return sum;
  }

  /// <summary>
  /// Compute the end battle military power status for the battle groups and the descriptor of the last survivor.
  /// </summary>
  private void ComputeEndBattleStatus()
  {
    float mainPower = 0f;
    float reinforcementPower = 0f;

    float initialMainPower = 0f;
    float initialReinforcementPower = 0f;

    // Sum up statuses of all entities
    for (int i = 0; i < this.Groups.Length; i++)
    {
      // Only Attacker and Defender groups count, both in the totals and in the shares.
      if (this.Groups[i].Role != EncounterGroupRole.Attacker && this.Groups[i].Role != EncounterGroupRole.Defender)
      {
        continue;
      }

      mainPower += this.Groups[i].GetPropertyValue(SimulationProperties.EncounterGroup.MainMilitaryPower);
      reinforcementPower += this.Groups[i].GetPropertyValue(SimulationProperties.EncounterGroup.ReinforcementMilitaryPower);

      initialMainPower += this.Groups[i].GetPropertyValue(SimulationProperties.EncounterGroup.InitialMainMilitaryPower);
      initialReinforcementPower += this.Groups[i].GetPropertyValue(SimulationProperties.EncounterGroup.InitialReinforcementMilitaryPower);
    }

    int survivorsCount = 0;
    for (int i = 0; i < this.Groups.Length; i++)
    {
      if (this.Groups[i].Role != EncounterGroupRole.Attacker && this.Groups[i].Role != EncounterGroupRole.Defender)
      {
        continue;
      }

      if (this.Groups[i].Status == EncounterEntityStatus.Alive)
      {
        survivorsCount++;
      }

      float relativeDeltaInitialMainPower = 0f;
      if (initialMainPower > 0f)
      {
        relativeDeltaInitialMainPower = this.Groups[i].GetPropertyValue(SimulationProperties.EncounterGroup.InitialMainMilitaryPower) / initialMainPower;
      }

      float relativeDeltaMainPower = 0f;
      if (mainPower > 0f)
      {
        relativeDeltaMainPower = this.Groups[i].GetPropertyValue(SimulationProperties.EncounterGroup.MainMilitaryPower) / mainPower;
      }

      float relativeDeltaInitialRPower = 0f;
      if (initialReinforcementPower > 0f)
      {
        relativeDeltaInitialRPower = this.Groups[i].GetPropertyValue(SimulationProperties.EncounterGroup.InitialReinforcementMilitaryPower) / initialReinforcementPower;
      }

      float relativeDeltaRPower = 0f;
      if (reinforcementPower > 0f)
      {
        relativeDeltaRPower = this.Groups[i].GetPropertyValue(SimulationProperties.EncounterGroup.ReinforcementMilitaryPower) / reinforcementPower;
      }

      // Delta = current share of the total minus initial share. Example: initial main powers 60
      // and 40 and current 30 and 10 turn shares of 0.6/0.4 into 0.75/0.25, giving deltas of +0.15
      // and -0.15. A zero total yields a share of 0.
      this.Groups[i].SetPropertyBaseValue(SimulationProperties.EncounterGroup.MainMilitaryPowerRelativeDelta, relativeDeltaMainPower - relativeDeltaInitialMainPower, this);
      this.Groups[i].SetPropertyBaseValue(SimulationProperties.EncounterGroup.ReinforcementMilitaryPowerRelativeDelta, relativeDeltaRPower - relativeDeltaInitialRPower, this);

      this.Groups[i].Refresh(false);
    }

    // If there is only one survivor, give him the LastSurvivor descriptor.
    if (survivorsCount == 1)
    {
      string lastSurvivorDescriptorName = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Encounter/LastSurvivorDescriptorName");
      IDatabase<SimulationDescriptor> simulationDescriptors = Databases.GetDatabase<SimulationDescriptor>(false);
      Encounter.AssertNotNull(simulationDescriptors);
      SimulationDescriptor lastSurvivorDescriptor = null;
      // If the descriptor name is not in the database, no group receives it.
      if (simulationDescriptors.TryGetValue(lastSurvivorDescriptorName, out lastSurvivorDescriptor))
      {
        for (int i = 0; i < this.Groups.Length; i++)
        {
          if (this.Groups[i].Role != EncounterGroupRole.Attacker && this.Groups[i].Role != EncounterGroupRole.Defender)
          {
            continue;
          }

          if (this.Groups[i].Status != EncounterEntityStatus.Alive)
          {
            continue;
          }

          this.Groups[i].AddDescriptor(lastSurvivorDescriptor, this);
          this.Groups[i].Refresh(false);
          // Only the first alive group is given the descriptor. With exactly one survivor, that is
          // the survivor.
          break;
        }
      }
    }

    this.RaiseBattleSimulationEvent(EncounterEventType.ComputeEndBattleStatus, null, null, null, true);
  }

  /// <summary>Dispose all the managed and unmanaged resources.</summary>
  private void Dispose(bool disposing)
  {
    // A second call does nothing.
    if (this.disposed)
    {
      return;
    }

    if (disposing)
    {
      if (this.Arena != null)
      {
        this.Arena.Dispose();
        this.Arena = null;
      }

      if (this.BattleEffectController != null)
      {
        this.BattleEffectController.Dispose();
        this.BattleEffectController = null;
      }

      if (this.Groups != null)
      {
        for (int i = 0; i < this.Groups.Length; i++)
        {
          this.Groups[i].DestructionComplete -= this.BattleSimulationGroup_DestructionComplete;
          this.Groups[i].StatusChanged -= this.BattleSimulationGroup_StatusChanged;
          this.Groups[i].Dispose();
          this.Groups[i] = null;
        }

        this.Groups = null;
      }

      // Handlers are removed so targets no longer call into the disposed simulation.
      foreach (IBattleSimulationTarget target in this.aliveTargets)
      {
        target.StatusChanged -= AliveTarget_StatusChanged;
      }

      this.aliveTargets.Clear();

      foreach (IBattleSimulationTarget target in this.deactivatedTargets)
      {
        target.StatusChanged -= DeactivatedTarget_StatusChanged;
      }

      this.deactivatedTargets.Clear();

      this.entitiesByEventTypes.Clear();
      this.ServerEncounter = null;
      this.CurrentPhaseDefinition = null;

      this.autonomousEntities.Clear();

      this.disposed = true;
    }
  }

  /// <summary>Handle battle end event.</summary>
  private void BattleSimulationGroup_DestructionComplete(object sender, BattleSimulationEntityDestructionCompleteEventArgs args)
  {
    // Set for any group and never cleared.
    this.battleHasToBeInterrupted = true;
  }

  /// <summary>Handle battle end event.</summary>
  private void BattleSimulationGroup_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
  {
    // Elimination or deactivation of any single group interrupts the battle phase.
    if (args.NewStatus == EncounterEntityStatus.Eliminated || args.NewStatus == EncounterEntityStatus.Deactivated)
    {
      this.battleHasToBeInterrupted = true;
    }
  }

  /// <summary>Release a squadron match.</summary>
  private void ReleaseSquadronMatch(SquadronMatch match)
  {
    if (match != null)
    {
      // Releasing a match that is not listed does nothing, so the instruction and the disposal
      // happen once.
      if (this.squadronMatches.Remove(match) == true)
      {
        AddInstruction(new EncounterReportInstruction_DestroySquadronMatch(this.CurrentTime, match.MatchGUID));
        match.Dispose();
      }
    }
  }

  /// <summary>Build an empty squadron match according to its type</summary>
  private SquadronMatch BuildSquadronMatchFromType(SquadronMatch.MatchType type)
  {
    SquadronMatch match = null;
    switch (type)
    {
      case SquadronMatch.MatchType.Assault:
        match = new SquadronMatch_Assault(GenerateEncounterEntityGUID());
        break;
      case SquadronMatch.MatchType.Chase:
        match = new SquadronMatch_Chase(GenerateEncounterEntityGUID());
        break;
      case SquadronMatch.MatchType.Duel:
        match = new SquadronMatch_Duel(GenerateEncounterEntityGUID());
        break;
      default:
        break;
    }

    return match;
  }

  private bool CanCreateMatchBetweenContenders(ISquadronMatchContender attacker, ISquadronMatchContender defender)
  {
    if (attacker == null || defender == null)
    {
      return false;
    }
    
    return (attacker.GroupEncounterGUID != defender.GroupEncounterGUID);
  }

  /// <summary>Structure containing different parameters values about the spawn of the battle ships.</summary>
  public struct ShipSpawnParameters
  {
    /// <summary>Duration in seconds between the arrival of 2 ships of the same flotilla.</summary>
    public double DelayBetweenShips;

    /// <summary>Duration in seconds to arrive in battle after leaving base ship.</summary>
    public double ShipArrivalDuration;

    /// <summary>Delay before starting hull deployment of a spawning ship, after it has reached its position in battle</summary>
    public double DelayBeforeHullDeployment;

    /// <summary>Delay between the hull deployment end and the modules deployment start</summary>
    public double DelayBeforeModuleDeployment;

    /// <summary>Duration of the modules deployment</summary>
    public double ModuleDeploymentDuration;

    /// <summary>Constructor.</summary>
    public ShipSpawnParameters(double delayBetweenShips, double shipArrivalDuration, double delayBeforeHullDeployment, double delayBeforeModuleDeployment, double moduleDeploymentDuration)
    {
      this.DelayBetweenShips = delayBetweenShips;
      this.ShipArrivalDuration = shipArrivalDuration;
      this.DelayBeforeHullDeployment = delayBeforeHullDeployment;
      this.DelayBeforeModuleDeployment = delayBeforeModuleDeployment;
      this.ModuleDeploymentDuration = moduleDeploymentDuration;
    }
  }
}
