/*
 * Simulates one ship in a battle as a set of sections that follow a position in its flotilla's
 * formation. Ignite is a coroutine that builds the ship from a reference EncounterShip, igniting
 * and registering each section in turn, and enrols the ship as a target once all sections are
 * ready; until it finishes, the phase methods do nothing. The ship then moves through Inactive,
 * Spawning and Spawned: Spawn sets an end time, UpdateSpawning makes the ship alive when that time
 * is reached, and only then are sections updated. Attacks are routed to the section facing the
 * attacker, the core section's status drives the ship's own, and medals are checked whenever a
 * base value is set through the instruction-container overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using static Cyrotor.Math.BezierPathDetailed;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleSimulationShip : BattleSimulationEntity, IEncounterEntityShip, IBattleSimulationTarget, IMedalHolder, ISquadronMatchContender, IEncounterEntityFlotilla, IEncounterEntityGroup, IBattleSimulationEntity, IEncounterEntity
{
	public BattleSimulationShip()
	{
		this.SortingValues = new Dictionary<StaticString, TargetingSortingValue>();
		this.SortingValues.Add("Type", new TargetingSortingValue(this.GetTargetType));
		this.SortingValues.Add("Size", new TargetingSortingValue(this.GetTargetSize));
		this.SortingValues.Add("Role", new TargetingSortingValue(this.GetTargetRole));
		this.State = BattleSimulationShip.ShipState.Inactive;
		this.Medals = new List<Medal>();
		this.medalPrerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext();
	}

	/// <summary>
	/// Medal definitions are loaded once for all ships; if the database is absent the array stays
	/// null and UpdateMedals checks nothing.
	/// </summary>
	static BattleSimulationShip()
	{
		IDatabase<MedalDefinition> database = Databases.GetDatabase<MedalDefinition>(false);
		if (database != null)
		{
			BattleSimulationShip.medalDefinitions = database.GetValues();
		}
	}

	public GameEntityGUID FlotillaEncounterGUID { get; private set; }

	/// <summary>
	/// A ship is its own ship entity, so this returns its own GUID.
	/// </summary>
	public GameEntityGUID ShipEncounterGUID
	{
		get
		{
			return this.EncounterEntityGUID;
		}
	}

	public SectionPatternDefinition SectionPatternDefinition { get; private set; }

	public BattleSimulationShipSection[] Sections { get; private set; }

	public EncounterEntityMotionFollower MotionFollower { get; private set; }

	public Dictionary<StaticString, TargetingSortingValue> SortingValues { get; private set; }

	public BattleSimulationShip.ShipState State { get; protected set; }

	public int OrderOfAppearance { get; private set; }

	public List<Medal> Medals { get; private set; }

	public BattleSimulationFlotilla Flotilla
	{
		get
		{
			return this.flotilla;
		}
	}

	public override IEncounterEntity Parent
	{
		get
		{
			return this.flotilla;
		}
	}

	public override IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			return this.Sections;
		}
	}

	public override double DestructionDuration
	{
		get
		{
			return (double)this.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceDuration);
		}
	}

	/// <summary>
	/// Boarding is detected by a tag on the simulation object; UpdateStatus uses it to deactivate a
	/// ship left without manpower.
	/// </summary>
	public bool IsBeingBoarded
	{
		get
		{
			return base.SimulationObject.Tags.Contains(BattleSimulationShip.boardingInProgressTagName);
		}
	}

	/// <summary>
	/// Range checks use the flotilla's barycenter rather than this ship's position, so all ships of
	/// one flotilla share a reference point.
	/// </summary>
	public Vector3 PositionUsedToCheckTagetingRanges
	{
		get
		{
			return this.flotilla.ShipsPositionBarycenter;
		}
	}

	public void InitTarget()
	{
		if (base.SimulationObject == null)
		{
			return;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		global::Encounter.AssertNotNull(database);
		SimulationDescriptor descriptor = null;
		if (database.TryGetValue(BattleSimulationShip.targetDefaultDescriptor, out descriptor))
		{
			base.SimulationObject.AddDescriptor(descriptor);
			return;
		}
		global::Encounter.LogError("The descriptor {0} could not be found in the database", new object[]
		{
			BattleSimulationShip.targetDefaultDescriptor
		});
	}

	public void AddTargeter()
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, this.GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) + 1f);
		this.Refresh(false);
	}

	public void RemoveTargeter()
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, this.GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) - 1f);
		this.Refresh(false);
	}

	/// <summary>
	/// Same as AddTargeter but for several targeters at once; passing 3 raises the count by 3.
	/// </summary>
	public void AddTargeters(int targetersCount)
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, this.GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) + targetersCount);
		this.Refresh(false);
	}

	public void RemoveTargeters(int targetersCount)
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterTarget.TargetersCount, this.GetPropertyValue(SimulationProperties.EncounterTarget.TargetersCount) - targetersCount);
		this.Refresh(false);
	}

	public StaticString GetTargetType()
	{
		return BattleSimulationShip.targetType;
	}

	public StaticString GetTargetSize()
	{
		return this.shipSize;
	}

	public StaticString GetTargetRole()
	{
		return this.shipRole;
	}

	/// <summary>
	/// A ship is always available at once.
	/// </summary>
	public double GetDelayBeforeBeingAvailable(double currentTime)
	{
		return 0.0;
	}

	/// <summary>
	/// Throws if referenceShip is null. Size and role are the descriptor names of the ship's
	/// ShipSize and ShipRole types. The medal context registers the simulation object under Context
	/// for the prerequisite checks in UpdateMedals.
	/// </summary>
	public IEnumerator Ignite(global::BattleSimulation simulation, EncounterShip referenceShip, BattleSimulationFlotilla simulationFlotilla, GameEntityGUID groupEncounterGUID)
	{
		if (referenceShip == null)
		{
			throw new ArgumentNullException("referenceShip");
		}
		this.flotilla = simulationFlotilla;
		this.Initialize(simulation, referenceShip);
		if (this.flotilla != null)
		{
			this.FlotillaEncounterGUID = this.flotilla.EncounterEntityGUID;
		}
		this.shipSize = referenceShip.Ship.GetDescriptorNameFromType(BattleSimulationShip.shipSizeDescriptorType);
		this.shipRole = referenceShip.Ship.GetDescriptorNameFromType(BattleSimulationShip.shipRoleDescriptorType);
		this.OrderOfAppearance = referenceShip.OrderOfAppearance;
		this.medalPrerequisiteContext.Register(BattleSimulationShip.prerequisiteContextActorMedalContext, base.SimulationObject);
		this.SectionPatternDefinition = referenceShip.Ship.ShipDesign.Layout.Definition.SectionPattern;
		global::Encounter.AssertNotNull(this.SectionPatternDefinition);
		// The ship follows its formation position through a follower registered with the
		// flotilla's motion controller, and it starts at the follower's pose.
		this.MotionFollower = new EncounterEntityMotionFollower(referenceShip.FormationPosition, 0.0);
		simulationFlotilla.MotionController.RegisterFollower(this.MotionFollower, false);
		this.Position = this.MotionFollower.Position;
		this.Rotation = this.MotionFollower.Rotation;
		this.BattleActions = new List<BattleActionDefinition>();
		foreach (BattleActionDefinition item in referenceShip.Ship.ShipDesign.GetBattleActions())
		{
			this.AddBattleAction(item);
		}
		// Sections are built in reference order, and SectionDefinition.Index from
		// GetEntityToTargetAtTime is used directly as an index into this array; index 0 is the
		// core.
		this.Sections = new BattleSimulationShipSection[referenceShip.Sections.Length];
		for (int index = 0; index < referenceShip.Sections.Length; index++)
		{
			this.Sections[index] = new BattleSimulationShipSection();
			// Each section's Ignite result is yielded to the caller before the section is
			// registered, hooked for status changes and added as a child.
			yield return this.Sections[index].Ignite(simulation, referenceShip.Sections[index], this);
			simulation.Register(this.Sections[index]);
			this.Sections[index].StatusChanged += this.BattleSimulationShipSection_StatusChanged;
			base.AddChild(this.Sections[index]);
		}
		// Target setup runs only after every section exists. ignited is set last, so the phase
		// methods stay idle until the ship is fully built.
		this.InitTarget();
		this.PostInitialize();
		this.flotilla.AddTarget(this);
		simulation.AddTarget(this);
		this.ignited = true;
		yield break;
	}

	public override void PhaseStart(global::BattleSimulation simulation)
	{
		if (!this.ignited)
		{
			return;
		}
		this.Position = this.MotionFollower.Position;
		this.Rotation = this.MotionFollower.Rotation;
		for (int i = 0; i < this.Sections.Length; i++)
		{
			this.Sections[i].PhaseStart(simulation);
		}
	}

	public override void PhaseUpdate(global::BattleSimulation simulation)
	{
		// Order matters: destroyed ships only advance their destruction, deactivated ones stay
		// frozen, and the pose is copied from the follower before spawning or section updates so
		// both see the current position.
		if (this.Status == EncounterEntityStatus.Destroyed)
		{
			this.UpdateDestruction(simulation);
			return;
		}
		if (this.Status == EncounterEntityStatus.Deactivated)
		{
			return;
		}
		if (!this.ignited)
		{
			return;
		}
		this.Position = this.MotionFollower.Position;
		this.Rotation = this.MotionFollower.Rotation;
		if (this.State == BattleSimulationShip.ShipState.Spawning)
		{
			this.UpdateSpawning(simulation);
			return;
		}
		if (this.State != BattleSimulationShip.ShipState.Spawned)
		{
			return;
		}
		for (int i = 0; i < this.Sections.Length; i++)
		{
			this.Sections[i].PhaseUpdate(simulation);
		}
		// Clearing ignited makes PhaseStart and PhaseEnd skip this ship, as well as later updates
		// that get past the status checks.
		if (this.HasBeenFullyDestroyed)
		{
			this.ignited = false;
		}
	}

	public override void PhaseEnd(global::BattleSimulation simulation)
	{
		if (!this.ignited)
		{
			return;
		}
		for (int i = 0; i < this.Sections.Length; i++)
		{
			this.Sections[i].PhaseEnd(simulation);
		}
	}

	/// <summary>
	/// The hull deployment delay is not part of the sum: an arrival of 2, a module delay of 1 and a
	/// deployment of 3 give 6.
	/// </summary>
	public double GetSpawningDuration(double arrivalDuration, double delayBeforeModulesDeployment, double modulesDeploymentDuration)
	{
		return arrivalDuration + delayBeforeModulesDeployment + modulesDeploymentDuration;
	}

	/// <summary>
	/// Marks the ship Spawning and records a spawn instruction. The end time is the start plus the
	/// spawning duration, moved to spawingPreferredEndtime if that is later: start 10 and duration
	/// 6 give 16, a preferred end of 18 gives 18, and a preferred end of 14 leaves 16.
	/// </summary>
	public void Spawn(global::BattleSimulation simulation, double startTime, double arrivalDuration, double delayBeforeHullDeployment, double delayBeforeModulesDeployment, double modulesDeploymentDuration, double spawingPreferredEndtime, bool alreadyVisible)
	{
		this.State = BattleSimulationShip.ShipState.Spawning;
		double spawningDuration = this.GetSpawningDuration(arrivalDuration, delayBeforeModulesDeployment, modulesDeploymentDuration);
		double spawningEnd = startTime + spawningDuration;
		if (spawingPreferredEndtime > spawningEnd)
		{
			spawningEnd = spawingPreferredEndtime;
		}
		this.spawningEndTime = spawningEnd;
		EncounterReportInstruction_Spawn instruction = new EncounterReportInstruction_Spawn(startTime, this, arrivalDuration, delayBeforeHullDeployment, delayBeforeModulesDeployment, modulesDeploymentDuration, 0.0, 0.0, alreadyVisible);
		simulation.AddInstruction(instruction);
	}

	public void UpdateSpawning(global::BattleSimulation simulation)
	{
		if (this.State != BattleSimulationShip.ShipState.Spawning)
		{
			return;
		}
		// The Spawned event is raised before State and Status change; after the change the ship is
		// Alive and its squadron modules are told they spawned.
		if (simulation.CurrentTime >= this.spawningEndTime)
		{
			simulation.RaiseBattleSimulationEvent(EncounterEventType.Spawned, this, null, null, false, 0U);
			this.State = BattleSimulationShip.ShipState.Spawned;
			this.Status = EncounterEntityStatus.Alive;
			this.SpawnAllSquadrons();
		}
	}

	/// <summary>
	/// A preferred target is kept while it is alive; a dead one falls back to the core section
	/// without checking the core's own status.
	/// </summary>
	public IBattleSimulationEntity GetEntityToTargetAtTime(BattleSimulationModule_Weapon attacker, double shootStartTime, double hitTime, IBattleSimulationEntity preferredTarget = null)
	{
		if (preferredTarget != null)
		{
			if (preferredTarget.Status != EncounterEntityStatus.Alive)
			{
				return this.GetCoreSection();
			}
			return preferredTarget;
		}
		else
		{
			BattleSimulationShipSection battleSimulationShipSection = null;
			Vector3 shipPosition;
			Quaternion shipRotation;
			// Otherwise the section is chosen by the angle of the attacker, taken at shot start,
			// as seen from the ship at hit time and flattened to the horizontal plane.
			// Vector3.Angle gives 0 to 180, and the sign of the cross product's y makes one side
			// negative: with the ship facing +z, an attacker at +x gives 90 and one at -x gives
			// -90.
			this.GetPositionAndRotationAtTime(hitTime, out shipPosition, out shipRotation);
			Vector3 attackerPosition;
			Quaternion attackerRotation;
			attacker.GetPositionAndRotationAtTime(shootStartTime, out attackerPosition, out attackerRotation);
			Vector3 toAttacker = attackerPosition - shipPosition;
			toAttacker.y = 0f;
			toAttacker = Vector3.Normalize(toAttacker);
			Vector3 shipForward = shipRotation * Vector3.forward;
			float attackAngle = Vector3.Angle(shipForward, toAttacker);
			if (Vector3.Cross(shipForward, toAttacker).y < 0f)
			{
				attackAngle = -attackAngle;
			}
			SectionDefinition sectionFromAngle = this.SectionPatternDefinition.GetSectionFromAngle(attackAngle);
			if (sectionFromAngle != null)
			{
				battleSimulationShipSection = this.Sections[sectionFromAngle.Index];
			}
			// A missing or dead section redirects to the core section, and if that is null the
			// ship itself becomes the target.
			if (battleSimulationShipSection == null || battleSimulationShipSection.Status != EncounterEntityStatus.Alive)
			{
				battleSimulationShipSection = this.GetCoreSection();
			}
			if (battleSimulationShipSection == null)
			{
				return this;
			}
			return battleSimulationShipSection;
		}
	}

	public void GetPositionAndRotationUsedToCheckTagetingRangesAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		this.flotilla.GetPositionAndRotationAtTime(time, out position, out rotation);
	}

	/// <summary>
	/// Without a flotilla there is no motion to sample, so the current position is returned for any
	/// time.
	/// </summary>
	public Vector3 GetPositionAtTime(double time)
	{
		if (this.flotilla != null)
		{
			Vector3 result;
			Quaternion quaternion;
			this.MotionFollower.GetPositionAndRotationAtTime(time, out result, out quaternion, false);
			return result;
		}
		return this.Position;
	}

	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		position = this.Position;
		rotation = this.Rotation;
		if (this.flotilla != null)
		{
			this.MotionFollower.GetPositionAndRotationAtTime(time, out position, out rotation, false);
		}
	}

	/// <summary>
	/// Every base-value change through this overload re-checks all medal prerequisites.
	/// </summary>
	public override void SetPropertyBaseValue(StaticString propertyName, float value, IEncounterReportInstructionsContainer instructionsContainer)
	{
		base.SetPropertyBaseValue(propertyName, value, instructionsContainer);
		this.UpdateMedals(instructionsContainer);
	}

	/// <summary>
	/// Medals are unique by definition name: a null or already held definition returns false and
	/// adds nothing.
	/// </summary>
	public bool AddMedal(MedalDefinition medalDefinition)
	{
		if (medalDefinition == null)
		{
			return false;
		}
		for (int i = 0; i < this.Medals.Count; i++)
		{
			if (this.Medals[i].Definition.Name == medalDefinition.Name)
			{
				return false;
			}
		}
		Medal item = new Medal(medalDefinition);
		this.Medals.Add(item);
		return true;
	}

	/// <summary>
	/// Only a newly added medal produces a report instruction, stamped at the container's last
	/// instruction start time, and a MedalGained event, so repeated checks award each medal once.
	/// </summary>
	public bool AddMedal(MedalDefinition medalDefinition, IEncounterReportInstructionsContainer instructionsContainer)
	{
		if (!this.AddMedal(medalDefinition))
		{
			return false;
		}
		EncounterReportInstruction_Medal instruction = new EncounterReportInstruction_Medal(instructionsContainer.LastInstructionStartTime, this, medalDefinition.Name);
		instructionsContainer.AddInstruction(instruction);
		this.BattleSimulationEventController.RaiseBattleSimulationEvent(EncounterEventType.MedalGained, this, null, instructionsContainer, false, 0U);
		return true;
	}

	public override void UpdateStatus(IEncounterReportInstructionsContainer instructionsContainer)
	{
		base.UpdateStatus(instructionsContainer);
		// A live ship that is being boarded and has no manpower left is deactivated rather than
		// destroyed.
		if (this.Status == EncounterEntityStatus.Alive && this.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock) <= 0f && this.IsBeingBoarded)
		{
			this.SetStatus(EncounterEntityStatus.Deactivated, instructionsContainer, true);
		}
	}

	/// <summary>
	/// The flotilla's shield is added before the ship's own, with the ship's radius scaled by the
	/// flotilla factor: a radius of 50 with a factor of 1.5 gives 75.
	/// </summary>
	protected override void InitializeShieldData()
	{
		base.InitializeShieldData();
		float shieldRadius = this.GetPropertyValue(SimulationProperties.Ship.ShieldRadius);
		if (this.flotilla != null)
		{
			this.ShieldData.Add(new ShieldData(this.flotilla, shieldRadius * this.flotilla.GetPropertyValue(SimulationProperties.Flotilla.ShieldRadiusFactor), EncounterEventType.Attack_HitShield));
		}
		this.ShieldData.Add(new ShieldData(this, shieldRadius, EncounterEventType.Attack_HitShield));
	}

	protected override void Initialize(global::BattleSimulation simulation, EncounterEntity referenceEntity)
	{
		base.Initialize(simulation, referenceEntity);
		// Ships start Inactive and become Alive only when spawning completes.
		this.Status = EncounterEntityStatus.Inactive;
	}

	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			this.flotilla = null;
			if (this.Sections != null)
			{
				for (int i = 0; i < this.Sections.Length; i++)
				{
					// Each section is unhooked from the status handler, disposed and dropped in
					// turn.
					this.Sections[i].StatusChanged -= this.BattleSimulationShipSection_StatusChanged;
					this.Sections[i].Dispose();
					this.Sections[i] = null;
				}
				this.Sections = null;
			}
			if (this.MotionFollower != null)
			{
				this.MotionFollower.Dispose();
				this.MotionFollower = null;
			}
			this.SortingValues.Clear();
			this.disposed = true;
		}
	}

	/// <summary>
	/// Section 0 acts as the core: its status drives the ship's status, and it is the fallback
	/// target.
	/// </summary>
	private BattleSimulationShipSection GetCoreSection()
	{
		return this.Sections[0];
	}

	/// <summary>
	/// Only core-section changes matter here: the core's destruction destroys the ship, and any
	/// other new status is copied onto the ship with the same container and event flag.
	/// </summary>
	private void BattleSimulationShipSection_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
	{
		BattleSimulationShipSection coreSection = this.GetCoreSection();
		if (args.Entity == coreSection)
		{
			if (args.NewStatus == EncounterEntityStatus.Destroyed)
			{
				this.Destroy(args.InstructionsContainer);
				return;
			}
			this.SetStatus(coreSection.Status, args.InstructionsContainer, args.RaisedEvent);
		}
	}

	/// <summary>
	/// Checks each loaded definition against the ship's context; AddMedal skips medals the ship
	/// already holds.
	/// </summary>
	private void UpdateMedals(IEncounterReportInstructionsContainer instructionsContainer)
	{
		if (BattleSimulationShip.medalDefinitions != null)
		{
			for (int i = 0; i < BattleSimulationShip.medalDefinitions.Length; i++)
			{
				if (BattleSimulationShip.medalDefinitions[i].CheckPrerequisites(this.medalPrerequisiteContext))
				{
					this.AddMedal(BattleSimulationShip.medalDefinitions[i], instructionsContainer);
				}
			}
		}
	}

	/// <summary>
	/// Squadron modules are found by type across all sections, and other modules are skipped.
	/// </summary>
	private void SpawnAllSquadrons()
	{
		for (int i = 0; i < this.Sections.Length; i++)
		{
			BattleSimulationShipSection battleSimulationShipSection = this.Sections[i];
			for (int j = 0; j < battleSimulationShipSection.Modules.Length; j++)
			{
				BattleSimulationModule_Squadron battleSimulationModule_Squadron = battleSimulationShipSection.Modules[j] as BattleSimulationModule_Squadron;
				if (battleSimulationModule_Squadron != null)
				{
					battleSimulationModule_Squadron.OnSpawned();
				}
			}
		}
	}

	private static readonly StaticString targetType = "Ship";

	private static readonly StaticString shipSizeDescriptorType = "ShipSize";

	private static readonly StaticString shipRoleDescriptorType = "ShipRole";

	private static readonly StaticString targetDefaultDescriptor = "EncounterTarget";

	private static readonly StaticString prerequisiteContextActorMedalContext = "Context";

	private static readonly StaticString boardingInProgressTagName = "BoardingPodEffectActive";

	private static MedalDefinition[] medalDefinitions;

	private PrerequisiteContext medalPrerequisiteContext;

	private StaticString shipSize;

	private StaticString shipRole;

	/// <summary>
	/// Set by Spawn and compared with the simulation time in UpdateSpawning.
	/// </summary>
	private double spawningEndTime;

	private BattleSimulationFlotilla flotilla;

	/// <summary>
	/// Set when Ignite completes and cleared once the ship is fully destroyed; it gates the phase
	/// methods.
	/// </summary>
	private bool ignited;

	/// <summary>
	/// Wraps the motion follower passed at construction.
	/// </summary>
	public class ShipMotionData
	{
		public ShipMotionData(EncounterEntityMotionFollower motionData)
		{
			this.MotionData = motionData;
		}

		public EncounterEntityMotionFollower MotionData { get; private set; }

		public ArcData CurrentArcData { get; private set; }
	}

	/// <summary>
	/// Lifecycle order: Inactive until Spawn, Spawning until the end time passes, then Spawned.
	/// </summary>
	public enum ShipState
	{
		Inactive,
		Spawning,
		Spawned
	}
}
