/*
 * Drives the scene-side presence of one encounter ship. Ignite, a coroutine, binds the object to
 * an EncounterShip and its flotilla and registers a motion follower with the flotilla's motion
 * controller. It then builds the visual prefab, the child module arrays and one section component
 * per simulation section, and finally the alterations, livery, scan icon, selection box and meta
 * formation. isIgnited keeps UpdateEntity idle until all of that is done; Release undoes it.
 * Damage dealt to other ships lives in per-target records that UpdateDamagesRecords expires and
 * reports to this ship's hulls. On destruction, the remaining sections are destroyed one at a
 * time, spread evenly over the destruction duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using UnityEngine;
public class GalaxyEncounterShip : GalaxyEncounterEntity, ISquadronMotionTarget, IGalaxySquadronTrajectoryHolder, IEncounterEntityShip, IAnimatorsHandler, IGuiBattleCardHolder, IGalaxyEncounterObstacle, IEncounterEntityWithPositionAtTime, IEncounterEntityFlotilla, IEncounterEntityGroup
{
	/// <summary>
	/// Raised by OnDocked, which passes its arguments through in a
	/// GuiBattleCardHolderDockedEventArgs; nothing is raised when no handler is attached.
	/// </summary>
	public event EventHandler<GuiBattleCardHolderDockedEventArgs> Docked;

	/// <summary>
	/// Read by UpdatePositionAndRotation. FollowMotionBehaviour copies the follower's rotation.
	/// LookAtDirection turns the ship toward its movement since the last update.
	/// </summary>
	public enum FacingType
	{
		FollowMotionBehaviour,
		LookAtDirection
	}

	/// <summary>
	/// Damage this ship has dealt to one target, keyed by the target's GUID. The target's hull
	/// modules are kept so that GetDamagesRecorderForTarget can find the record from a hull
	/// reference.
	/// </summary>
	public class DamagesRecordsOnTarget : IDisposable
	{
		private bool disposed;

		/// <summary>
		/// Running total of every value passed to RecordDamages; nothing in the class lowers it.
		/// </summary>
		private float totalDamageDone;

		public GameEntityGUID TargetGUID
		{
			get;
			private set;
		}

		public GalaxyModuleHull[] TargetModuleHulls
		{
			get;
			private set;
		}

		public TimeSpanValuesRecorder DamagesRecorder
		{
			get;
			private set;
		}

		public float TotalDamageDone
		{
			get
			{
				return totalDamageDone;
			}
		}

		public DamagesRecordsOnTarget(GameEntityGUID targetGUID, GalaxyModuleHull[] moduleHulls)
		{
			TargetGUID = targetGUID;
			TargetModuleHulls = moduleHulls;
			DamagesRecorder = new TimeSpanValuesRecorder(10.0);
			totalDamageDone = 0f;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		public void RecordDamages(double time, float damagesValue)
		{
			// TotalDamageDone sums every value passed in; the recorder receives every
			// value.
			totalDamageDone += damagesValue;
			DamagesRecorder.RecordValue(time, damagesValue);
		}

		public override string ToString()
		{
			return string.Format("Damages against {0}: {1}", TargetGUID, DamagesRecorder.AccumulatedValue);
		}

		/// <summary>
		/// The disposed flag makes repeat calls do nothing. Nulling TargetModuleHulls makes
		/// GetDamagesRecorderForTarget skip this record from then on.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				DamagesRecorder.Dispose();
				TargetModuleHulls = null;
				disposed = true;
			}
		}
	}

	/// <summary>
	/// Per-line data handed to the procedural renderer, laid out sequentially with 4-byte packing:
	/// two Vector3 (24 bytes) plus two floats, 32 bytes per line. IsPlayer is stored as 1 or 0.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	private struct LineInfo
	{
		public Vector3 Start;

		public Vector3 End;

		public float StartTime;

		public float IsPlayer;
	}
	
	/// <summary>
	/// Name of the section visual whose health OnDestructionComplete sets to zero.
	/// </summary>
	private static string hullSectionVisualName = "Hull";

	private double destructionDuration;

	/// <summary>
	/// Number of sections still alive when OnDestruction ran; the destruction duration is divided
	/// by it.
	/// </summary>
	private int sectionsToDestroyCount;

	/// <summary>
	/// Countdown, in seconds of Time.deltaTime, until UpdateDestruction destroys the next section.
	/// </summary>
	private double remainingDurationBeforeNextSectionDestruction;

	private double delayBetweenSectionsDestruction;

	private ProceduralGeometryRenderer<LineInfo> lineRenderer;

	private bool visible;

	private float visibleStartTime;

	private Vector3 lastPosition;

	private Quaternion lastRotation;

	/// <summary>
	/// Twelve entries, one per cube edge: 0-3 are the bottom ring, 4-7 the top ring and 8-11 the
	/// vertical edges.
	/// </summary>
	private LineInfo[] lines = new LineInfo[12];

	/// <summary>
	/// Filled by InitFeeback. Corners 0-3 lie at y = -1 and corners 4-7 at y = +1, in the same
	/// winding order, so corner i+4 sits directly above corner i.
	/// </summary>
	private Vector3[] unitCubeCorners = new Vector3[8];

	/// <summary>
	/// Copied from the first hull in BuildAvailableHulls. OnDestructionComplete passes it to
	/// LeaveIn on every visual.
	/// </summary>
	private double disappearanceDelayAfterDestruction;

	private IGalaxyModule[] visuals;

	/// <summary>
	/// Stays true until InitFeeback compares this ship's empire index with the active player's.
	/// </summary>
	private bool isPlayerEmpire = true;

	public List<DamagesRecordsOnTarget> damagesRecords = new List<DamagesRecordsOnTarget>();
	
	private const string AvoidanceColliderObjectName = "AvoidanceCollider";

	/// <summary>
	/// Set as the last step of Ignite and cleared by Release. UpdateEntity does nothing while it is
	/// false.
	/// </summary>
	private bool isIgnited;

	/// <summary>
	/// Hull-tagged shooters, switched off by OnDeactivation.
	/// </summary>
	private List<HxFxParticleShooter> particleShootersToStopOnDeactivation = new List<HxFxParticleShooter>();

	/// <summary>
	/// ShieldDeactivation-tagged shooters, switched on or off by OnShieldDeactivation.
	/// </summary>
	private List<HxFxParticleShooter> particleShootersShieldDeactivation = new List<HxFxParticleShooter>();

	private List<GalaxyEncounterModule_Squadron> ownedSquadrons = new List<GalaxyEncounterModule_Squadron>();

	private EncounterShip encounterShip;

	private List<GalaxyEncounterShipSection> sections = new List<GalaxyEncounterShipSection>();

	private ReadOnlyCollection<GalaxyEncounterShipSection> sectionsReadOnly;

	private SquadronMetaFormationDefinition associatedMetaFormationDefinition;

	public FacingType FacingUpdateType { get; set; }

	/// <summary>
	/// Rotation relative to the pose saved at the last UpdatePositionAndRotation, so that
	/// lastRotation * RotationDelta equals Rotation.
	/// </summary>
	public Quaternion RotationDelta
	{
		get
		{
			return Quaternion.Inverse(lastRotation) * Rotation;
		}
	}

	/// <summary>
	/// Written only when the position actually changed, so a stationary ship keeps reporting its
	/// last non-zero step.
	/// </summary>
	public Vector3 LastMove { get; private set; }

	/// <summary>
	/// Movement since the previous UpdatePositionAndRotation; Vector3.zero while the ship is
	/// stationary.
	/// </summary>
	public Vector3 PositionDelta
	{
		get
		{
			return Position - lastPosition;
		}
	}

	public EncounterEntityMotionFollower MotionFollower { get; private set; }

	public GalaxySquadronMatchTrajectory[] Trajectories { get; private set; }

	public List<DamagesRecordsOnTarget> DamagesRecords
	{
		get
		{
			return damagesRecords;
		}
	}

	public IGalaxyModule[] Visuals
	{
		get
		{
			return visuals;
		}
	}

	public GalaxyModuleTurret[] AvailableTurrets { get; private set; }

	public GalaxyModuleShipSection[] AvailableShipSections { get; private set; }

	public GalaxyModuleShield[] AvailableShields { get; private set; }

	public GalaxyModuleHull[] AvailableHulls { get; private set; }

	public List<GalaxyEncounterModule_Squadron> OwnedSquadrons
	{
		get
		{
			return ownedSquadrons;
		}
	}

	public EncounterShip EncounterShip
	{
		get
		{
			return encounterShip;
		}
	}

	public override EncounterEntity EncounterEntity
	{
		get
		{
			return encounterShip;
		}
	}

	public GalaxyEncounterFlotilla GalaxyEncounterFlotilla { get; private set; }

	public override IEncounterEntity Parent
	{
		get
		{
			return GalaxyEncounterFlotilla;
		}
	}

	/// <summary>
	/// Yields the sections in the order Ignite created them.
	/// </summary>
	public override IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			for (int i = 0; i < sections.Count; i++)
			{
				yield return sections[i];
			}
		}
	}

	public ReadOnlyCollection<GalaxyEncounterShipSection> Sections
	{
		get
		{
			// The read-only wrapper is created once and wraps the live list, so it shows sections
			// added or cleared afterwards.
			return sectionsReadOnly ?? (sectionsReadOnly = sections.AsReadOnly());
		}
	}

	public GameEntityGUID FlotillaEncounterGUID
	{
		get
		{
			// Zero whenever no EncounterShip is bound, that is, before Ignite or after Release.
			return (encounterShip != null) ? encounterShip.FlotillaEncounterGUID : GameEntityGUID.Zero;
		}
	}

	public GameEntityGUID ShipEncounterGUID
	{
		get
		{
			return EncounterEntityGUID;
		}
	}

	public override bool CanOccludeCameraVision
	{
		get
		{
			return true;
		}
	}

	public List<Animator> Animators { get; private set; }

	public float GuiBattleCardScaleFactor
	{
		get
		{
			// Falls back to a scale of 1 when no EncounterShip is bound.
			return (encounterShip != null) ? encounterShip.GetPropertyValue(SimulationProperties.EncounterShip.GuiBattleCardScaleFactor) : 1f;
		}
	}

	public bool CheckOcclusionForGuiBattleCard
	{
		get
		{
			return true;
		}
	}

	public bool CanOccludeOtherGuiBattleCards
	{
		get
		{
			return true;
		}
	}

	public bool IsActive
	{
		get
		{
			return Status == EncounterEntityStatus.Alive;
		}
	}

	/// <summary>
	/// This and the next two distance properties read through EncounterShip without a null check,
	/// so they need a bound ship, between Ignite and Release.
	/// </summary>
	public float VisibilityDistanceMin
	{
		get
		{
			return EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.GuiBattleCardDistanceMin);
		}
	}

	public float VisibilityDistanceMax
	{
		get
		{
			return EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.GuiBattleCardDistanceMax);
		}
	}

	public float VisibilityDistanceSimplified
	{
		get
		{
			return EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.GuiBattleCardDistanceSimplified);
		}
	}

	public Empire Empire
	{
		get
		{
			return encounterShip.Empire;
		}
	}

	/// <summary>
	/// A destroyed ship stops counting as an obstacle for avoidance.
	/// </summary>
	public bool ConsiderForAvoidance
	{
		get
		{
			return !HasBeenDestroyed;
		}
	}

	public CapsuleCollider AvoidanceCollider { get; private set; }

	public override void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio)
	{
		base.OnUpdateHealth(newHealth, deltaHealth, newHealthRatio);
	}

	/// <summary>
	/// The guard lets only the first call set up pacing. Example: a duration of 2.0 with 4 live
	/// sections gives a 0.5 s delay. Because the countdown starts at 0, the first section goes on
	/// the next UpdateDestruction.
	/// </summary>
	public override void OnDestruction(double destructionDuration)
	{
		if (!HasBeenDestroyed && !IsBeingDestroyed)
		{
			for (int i = 0; i < sections.Count; i++)
			{
				if (!sections[i].HasBeenDestroyed && !sections[i].IsBeingDestroyed)
				{
					sectionsToDestroyCount++;
				}
			}
			this.destructionDuration = destructionDuration;
			remainingDurationBeforeNextSectionDestruction = 0.0;
			delayBetweenSectionsDestruction = this.destructionDuration / sectionsToDestroyCount;
			base.OnDestruction(destructionDuration);
		}
	}

	/// <summary>
	/// Sets the "Hull" section visual's health to zero when one is found, then schedules every
	/// visual to leave after the delay taken from the first hull.
	/// </summary>
	public override void OnDestructionComplete()
	{
		if (!HasBeenDestroyed)
		{
			IGalaxyModuleSection sectionVisualByName = GetSectionVisualByName(hullSectionVisualName);
			if (sectionVisualByName != null)
			{
				sectionVisualByName.HealthProportion = 0f;
			}
			HideAllVisuals(disappearanceDelayAfterDestruction);
			base.OnDestructionComplete();
		}
	}

	/// <summary>
	/// Destroys at most one section per call: the first one not yet destroyed or being destroyed.
	/// It sends Destruction and then DestructionComplete to that section's alteration controller.
	/// Adding the delay, instead of assigning it, keeps any overshoot. Example: a delay of 0.5 with
	/// the countdown at -0.02 leaves 0.48.
	/// </summary>
	protected override void UpdateDestruction()
	{
		remainingDurationBeforeNextSectionDestruction -= Time.deltaTime;
		if (remainingDurationBeforeNextSectionDestruction <= 0.0)
		{
			for (int i = 0; i < sections.Count; i++)
			{
				if (!sections[i].HasBeenDestroyed && !sections[i].IsBeingDestroyed)
				{
					sections[i].AlterationController.HandleEvent(global::AlterationController.Events.Destruction);
					sections[i].AlterationController.HandleEvent(global::AlterationController.Events.DestructionComplete);
					break;
				}
			}
			remainingDurationBeforeNextSectionDestruction += delayBetweenSectionsDestruction;
		}
	}

	/// <summary>
	/// The early return on an unchanged value keeps Draw from being registered twice. lineRenderer
	/// must exist first, so InitFeeback has to run before this.
	/// </summary>
	public void SetSelected(bool value)
	{
		if (visible != value)
		{
			visible = value;
			if (visible)
			{
				visibleStartTime = Time.timeSinceLevelLoad;
				lineRenderer.RegisterWriter(Draw);
			}
			else
			{
				lineRenderer.UnRegisterWriter(Draw);
			}
		}
	}

	/// <summary>
	/// Called by the renderer for as long as Draw is registered. It writes all twelve edges that
	/// UpdateSelectionFeeback last computed.
	/// </summary>
	private void Draw(ProceduralGeometryRenderer<LineInfo> renderer)
	{
		renderer.Write(lines);
	}

	/// <summary>
	/// Fetches the shared "ShipSelection" renderer from the graphics services and fills the unit
	/// cube used for the selection box.
	/// </summary>
	private void InitFeeback()
	{
		ProceduralGeometryRendererManager proceduralGeometryRendererManager = Cyrotor.Unity.Graphics.Services.GetService<ProceduralGeometryRendererManager>();
		lineRenderer = proceduralGeometryRendererManager.GetOrCreateRenderer<LineInfo>("ShipSelection");
		unitCubeCorners[0] = new Vector3(-1f, -1f, -1f);
		unitCubeCorners[1] = new Vector3(1f, -1f, -1f);
		unitCubeCorners[2] = new Vector3(1f, -1f, 1f);
		unitCubeCorners[3] = new Vector3(-1f, -1f, 1f);
		unitCubeCorners[4] = new Vector3(-1f, 1f, -1f);
		unitCubeCorners[5] = new Vector3(1f, 1f, -1f);
		unitCubeCorners[6] = new Vector3(1f, 1f, 1f);
		unitCubeCorners[7] = new Vector3(-1f, 1f, 1f);
		int index = GetPlayerEmpireIndex();
		isPlayerEmpire = (Empire != null && Empire.Index == index);
	}

	/// <summary>
	/// Maps a unit-cube coordinate onto the ship's LocalBounds and then into world space with the
	/// last saved pose. Example: (1,1,1) with extents (2,1,3) and center (0,1,0) gives local
	/// (2,2,3); this is then rotated and translated.
	/// </summary>
	private Vector3 WorldPosition(Vector3 localPosition)
	{
		Vector3 position = lastPosition;
		Bounds bounds = LocalBounds;
		Quaternion rotation = lastRotation;
		Vector3 mappedPosition = localPosition;
		mappedPosition.Scale(bounds.extents);
		mappedPosition += bounds.center;
		mappedPosition = rotation * mappedPosition;
		mappedPosition += position;
		return mappedPosition;
	}

	/// <summary>
	/// Returns 0 when the player controller service is missing or the active player's empire is not
	/// a global::Empire.
	/// </summary>
	private int GetPlayerEmpireIndex()
	{
		int result = 0;
		IPlayerControllerRepositoryService playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService != null)
		{
			global::Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as global::Empire;
			if (empire != null)
			{
				result = empire.Index;
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds the edges from the unit corners every frame, because the previous pass overwrote
	/// Start and End with world positions. Example for i = 3: bottom edge 3-&gt;0, top edge
	/// 7-&gt;4, vertical edge 3-&gt;7.
	/// </summary>
	private void UpdateSelectionFeeback()
	{
		if (visible)
		{
			for (int i = 0; i < 4; i++)
			{
				lines[i].Start = unitCubeCorners[i];
				lines[i].End = unitCubeCorners[(i + 1) % 4];
				lines[i + 4].Start = unitCubeCorners[i + 4];
				lines[i + 4].End = unitCubeCorners[(i + 1) % 4 + 4];
				lines[i + 8].Start = lines[i].Start;
				lines[i + 8].End = lines[i + 4].Start;
			}
			for (int j = 0; j < lines.Length; j++)
			{
				lines[j].Start = WorldPosition(lines[j].Start);
				lines[j].End = WorldPosition(lines[j].End);
				lines[j].StartTime = visibleStartTime;
				lines[j].IsPlayer = (isPlayerEmpire ? 1 : 0);
			}
		}
	}

	/// <summary>
	/// Gives every hull the empire's affinity mapping name, color and index for its logo. It needs
	/// a bound ship and the hull array from BuildSubParts.
	/// </summary>
	protected void InitLivery()
	{
		global::Empire empire = Empire;
		Color color = empire.Color;
		int index = empire.Index;
		string affinityMappingName = (string)empire.Faction.AffinityMapping.Name;
		int hullCount = (AvailableHulls != null) ? AvailableHulls.Length : 0;
		for (int i = 0; i < hullCount; i++)
		{
			AvailableHulls[i].SetMainLogoInformation(affinityMappingName, color, index);
		}
	}

	/// <summary>
	/// The resolved asset paths are only logged. The icon prefab is given only to the first hull,
	/// and only when a prefab and at least one hull exist.
	/// </summary>
	protected void InitScanView(IGalaxyEntityMappingService mappingService, InterpreterContext context)
	{
		List<string> assetPaths = new List<string>();
		mappingService.FillAssetPath(encounterShip.Ship, "EncounterShipScanViewIcon", context, assetPaths);
		if (assetPaths.Count > 0)
		{
			Debug.Log(assetPaths[0]);
		}
		GameObject prefab = mappingService.GetPrefab(encounterShip.Ship, "EncounterShipScanViewIcon", context);
		if (prefab != null)
		{
			int hullCount = (AvailableHulls != null) ? AvailableHulls.Length : 0;
			if (hullCount > 0)
			{
				AvailableHulls[0].SetScanViewIcon(prefab);
			}
		}
	}

	/// <summary>
	/// Rotates the ship's formation offset by the flotilla's rotation and adds the flotilla's
	/// position.
	/// </summary>
	private Vector3 GetPositionInFormation()
	{
		Vector3 rotatedOffset = GalaxyEncounterFlotilla.transform.rotation * encounterShip.FormationPosition;
		return GalaxyEncounterFlotilla.transform.position + rotatedOffset;
	}

	public void InitAssaultTrajectories()
	{
		// Uses the single-argument GetComponentsInChildren, which leaves out inactive children.
		Trajectories = GetComponentsInChildren<GalaxySquadronMatchTrajectory>();
	}

	/// <summary>
	/// The Unity == null check also skips destroyed targets. The first hit on a target creates its
	/// record, which keeps the target's hull array as it is at that moment.
	/// </summary>
	public void RecordDamagesAgainstTarget(double time, float damagesValue, GalaxyEncounterShip target)
	{
		if (!(target == null))
		{
			DamagesRecordsOnTarget damagesRecordsOnTarget = GetDamagesRecordsOnTarget(target.EncounterEntityGUID);
			if (damagesRecordsOnTarget == null)
			{
				DamagesRecordsOnTarget newRecord = new DamagesRecordsOnTarget(target.EncounterEntityGUID, target.AvailableHulls);
				damagesRecords.Add(newRecord);
				damagesRecordsOnTarget = newRecord;
			}
			damagesRecordsOnTarget.RecordDamages(time, damagesValue);
		}
	}

	/// <summary>
	/// Linear search that returns the first record with the matching GUID, or null.
	/// </summary>
	public DamagesRecordsOnTarget GetDamagesRecordsOnTarget(GameEntityGUID targetGUID)
	{
		for (int i = 0; i < damagesRecords.Count; i++)
		{
			if (damagesRecords[i].TargetGUID == targetGUID)
			{
				return damagesRecords[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Compares hull references across all records and returns the first match. Disposed records
	/// have null hull arrays and are skipped.
	/// </summary>
	public TimeSpanValuesRecorder GetDamagesRecorderForTarget(GalaxyModuleHull moduleHull)
	{
		for (int i = 0; i < damagesRecords.Count; i++)
		{
			DamagesRecordsOnTarget damagesRecordsOnTarget = damagesRecords[i];
			if (damagesRecordsOnTarget.TargetModuleHulls != null)
			{
				for (int j = 0; j < damagesRecordsOnTarget.TargetModuleHulls.Length; j++)
				{
					if (damagesRecordsOnTarget.TargetModuleHulls[j] == moduleHull)
					{
						return damagesRecordsOnTarget.DamagesRecorder;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Every hull gets StartTargetPass, then one AddTarget call for each surviving record, then
	/// EndTargetPass. A record is disposed and removed when its recorder's Update returns true and
	/// the accumulated value is at most 0.0001.
	/// </summary>
	public void UpdateDamagesRecords(double time)
	{
		int recordCount = damagesRecords.Count;
		int hullCount = (AvailableHulls != null) ? AvailableHulls.Length : 0;
		for (int i = 0; i < hullCount; i++)
		{
			AvailableHulls[i].StartTargetPass();
		}
		for (int j = 0; j < recordCount; j++)
		{
			DamagesRecordsOnTarget damagesRecordsOnTarget = damagesRecords[j];
			TimeSpanValuesRecorder damagesRecorder = damagesRecordsOnTarget.DamagesRecorder;
			if (damagesRecorder.Update(time) && (double)damagesRecorder.AccumulatedValue <= 0.0001)
			{
				damagesRecordsOnTarget.Dispose();
				damagesRecordsOnTarget = null;
				damagesRecorder = null;
				damagesRecords.RemoveAt(j);
				// Stepping j and recordCount back keeps the record that moved into slot j from
				// being skipped.
				j--;
				recordCount--;
			}
			if (damagesRecordsOnTarget != null)
			{
				for (int k = 0; k < hullCount; k++)
				{
					// Each target is reported to every hull through the target's first hull, with
					// its per-second rate and lifetime total.
					AvailableHulls[k].AddTarget(damagesRecordsOnTarget.TargetModuleHulls[0], damagesRecorder.AccumulatedValuePerSecond, damagesRecordsOnTarget.TotalDamageDone);
				}
			}
		}
		for (int l = 0; l < hullCount; l++)
		{
			AvailableHulls[l].EndTargetPass();
		}
	}

	/// <summary>
	/// Disposes every record before clearing the list.
	/// </summary>
	private void ClearDamagesRecords()
	{
		for (int i = 0; i < damagesRecords.Count; i++)
		{
			damagesRecords[i].Dispose();
		}
		damagesRecords.Clear();
	}

	/// <summary>
	/// A squadron that is already registered is ignored.
	/// </summary>
	public void RegisterSquadron(GalaxyEncounterModule_Squadron squadron)
	{
		if (!ownedSquadrons.Contains(squadron))
		{
			ownedSquadrons.Add(squadron);
		}
	}

	/// <summary>
	/// Returns the first turret whose Name matches, or null when there is none or the array is not
	/// built.
	/// </summary>
	public GalaxyModuleTurret GetTurretByName(string turretName)
	{
		if (AvailableTurrets != null)
		{
			for (int i = 0; i < AvailableTurrets.Length; i++)
			{
				if (AvailableTurrets[i].Name == turretName)
				{
					return AvailableTurrets[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first section visual with a matching SectionName, or null.
	/// </summary>
	public GalaxyModuleShipSection GetSectionVisualByName(string sectionVisualName)
	{
		if (AvailableShipSections != null)
		{
			for (int i = 0; i < AvailableShipSections.Length; i++)
			{
				if (AvailableShipSections[i].SectionName == sectionVisualName)
				{
					return AvailableShipSections[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Passing true switches the shield-deactivation shooters on, and false switches them off.
	/// </summary>
	public void OnShieldDeactivation(bool deactivated)
	{
		for (int i = 0; i < particleShootersShieldDeactivation.Count; i++)
		{
			particleShootersShieldDeactivation[i].On = deactivated;
		}
	}

	/// <summary>
	/// Switches off the hull-tagged shooters and asks every visual module to deactivate after 2
	/// seconds.
	/// </summary>
	public void OnDeactivation()
	{
		for (int i = 0; i < particleShootersToStopOnDeactivation.Count; i++)
		{
			particleShootersToStopOnDeactivation[i].On = false;
		}
		IGalaxyModule[] galaxyModules = Visuals;
		foreach (IGalaxyModule galaxyModule in galaxyModules)
		{
			galaxyModule.DeactivateIn(2f);
		}
	}

	private void BuildAvailableTurrets()
	{
		// Passing true makes this and the other Build methods include inactive children.
		AvailableTurrets = GetComponentsInChildren<GalaxyModuleTurret>(true);
	}

	private void BuildAvailableShipSections()
	{
		AvailableShipSections = GetComponentsInChildren<GalaxyModuleShipSection>(true);
	}

	private void BuildAvailableShields()
	{
		AvailableShields = GetComponentsInChildren<GalaxyModuleShield>(true);
	}

	private void BuildAvailableHulls()
	{
		AvailableHulls = GetComponentsInChildren<GalaxyModuleHull>(true);
		if (AvailableHulls != null && AvailableHulls.Length > 0)
		{
			disappearanceDelayAfterDestruction = AvailableHulls[0].DisappearanceDelayAfterDestruction;
		}
	}

	private void BuildAvailableVisuals()
	{
		visuals = GetComponentsInChildren<IGalaxyModule>(true);
	}

	/// <summary>
	/// Shooters tagged "Destruction" go into neither list. Any other shooter can go into both
	/// lists, depending on its "Hull" and "ShieldDeactivation" tags. The module arrays built here
	/// are used by the later steps of Ignite.
	/// </summary>
	private void BuildSubParts()
	{
		HxFxParticleShooter[] particleShooters = GetComponentsInChildren<HxFxParticleShooter>(true);
		if (particleShooters != null)
		{
			for (int i = 0; i < particleShooters.Length; i++)
			{
				if (!particleShooters[i].ContainsTag("Destruction"))
				{
					if (particleShooters[i].ContainsTag("Hull"))
					{
						particleShootersToStopOnDeactivation.Add(particleShooters[i]);
					}
					if (particleShooters[i].ContainsTag("ShieldDeactivation"))
					{
						particleShootersShieldDeactivation.Add(particleShooters[i]);
					}
				}
			}
		}
		BuildAvailableHulls();
		BuildAvailableTurrets();
		BuildAvailableShipSections();
		BuildAvailableShields();
		BuildAvailableVisuals();
	}

	/// <summary>
	/// Drops the module arrays only. Getters such as GetTurretByName return null afterwards.
	/// </summary>
	private void ReleaseSubParts()
	{
		visuals = null;
		AvailableHulls = null;
		AvailableShields = null;
		AvailableShipSections = null;
		AvailableTurrets = null;
	}

	private void HideAllVisuals(double delay)
	{
		for (int i = 0; i < visuals.Length; i++)
		{
			visuals[i].LeaveIn((float)delay);
		}
	}

	/// <summary>
	/// Order matters. The follower is registered before its pose is read. The visual is parented at
	/// the local origin before bounds are taken. BuildSubParts runs before the steps that read
	/// module arrays. isIgnited is set last, so updates wait for the whole setup.
	/// </summary>
	public IEnumerator Ignite(EncounterShip encounterShip, GalaxyEncounterFlotilla galaxyEncounterFlotilla, IGalaxyEncounterEntityRepository entityRepository)
	{
		if (encounterShip == null)
		{
			// The check comes before any field is assigned, so a failed call leaves the object
			// untouched.
			throw new ArgumentNullException("encounterShip");
		}
		EncounterEntityGUID = encounterShip.EncounterEntityGUID;
		this.encounterShip = encounterShip;
		GalaxyEncounterFlotilla = galaxyEncounterFlotilla;
		MotionFollower = new EncounterEntityMotionFollower(this.encounterShip.FormationPosition);
		GalaxyEncounterFlotilla.MotionController.RegisterFollower(MotionFollower);
		Position = MotionFollower.Position;
		Rotation = MotionFollower.Rotation;
		base.transform.position = Position;
		base.transform.rotation = Rotation;
		Animators = new List<Animator>();
		IGalaxyEntityMappingService mappingService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
		if (mappingService == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The IGalaxyEntityMappingService could not be found...");
		}
		InterpreterContext context = null;
		// The mapping context is created through the ref argument; it is used to instantiate the
		// visual and later reused for the scan icon.
		this.encounterShip.Ship.AddMappingInfo(ref context, this.encounterShip.Empire);
		GameObject visualGameObject = mappingService.Instantiate("EncounterShip", this.encounterShip.Ship.SimulationObject, context);
		if (visualGameObject != null)
		{
			visualGameObject.transform.parent = base.transform;
			visualGameObject.transform.localPosition = Vector3.zero;
			visualGameObject.transform.localRotation = Quaternion.identity;
			BoundsHolder componentInChildren = visualGameObject.GetComponentInChildren<BoundsHolder>();
			// Bounds come from a BoundsHolder if there is one, otherwise from a
			// SkinnedMeshRenderer's localBounds; failing both, LocalBounds is left unchanged.
			if (componentInChildren != null)
			{
				LocalBounds = componentInChildren.Bounds;
			}
			else
			{
				SkinnedMeshRenderer skinnedMeshRenderer = visualGameObject.GetComponentInChildren<SkinnedMeshRenderer>();
				if (skinnedMeshRenderer != null)
				{
					LocalBounds = skinnedMeshRenderer.localBounds;
				}
			}
			// FindChild looks only at direct children of the visual root.
			Transform transform = visualGameObject.transform.FindChild(AvoidanceColliderObjectName);
			if (transform != null)
			{
				AvoidanceCollider = transform.GetComponent<CapsuleCollider>();
			}
			Animators.AddRange(visualGameObject.GetComponentsInChildren<Animator>());
		}
		BuildSubParts();
		// One GalaxyEncounterShipSection per simulation section. Each section's Ignite is yielded
		// before the section is registered with the repository and added to the list.
		for (int i = 0; i < encounterShip.Sections.Length; i++)
		{
			GameObject sectionGameObject = new GameObject("Section#" + i);
			GalaxyEncounterShipSection galaxyShipSection = sectionGameObject.AddComponent<GalaxyEncounterShipSection>();
			if ((bool)galaxyShipSection)
			{
				galaxyShipSection.transform.parent = myTransform;
				galaxyShipSection.transform.localPosition = Vector3.zero;
				galaxyShipSection.transform.localRotation = Quaternion.identity;
				yield return galaxyShipSection.Ignite(encounterShip.Sections[i], this, entityRepository);
				entityRepository.Register(galaxyShipSection);
				sections.Add(galaxyShipSection);
			}
		}
		BoxCollider collider = GetComponent<BoxCollider>();
		if (collider != null)
		{
			// A BoxCollider on the ship is resized to match the bounds found above.
			collider.size = LocalBounds.size;
		}
		yield return BuildAlterationController();
		yield return InitGalaxyTarget();
		InstanciateTurretHatches(mappingService);
		InitLivery();
		InitScanView(mappingService, context);
		InitFeeback();
		InitAssaultTrajectories();
		InitAssociatedMetaFormation();
		isIgnited = true;
	}

	/// <summary>
	/// Spawns a hatch for each turret that has no instanced turret. A single context is cleared and
	/// refilled per turret with TurretType, the faction descriptor name with its "ShipFaction"
	/// prefix removed (for example, "ShipFactionX" gives "X"), and the design's custom skin name as
	/// SpecialType.
	/// </summary>
	private void InstanciateTurretHatches(IGalaxyEntityMappingService mappingService)
	{
		InterpreterContext interpreterContext = new InterpreterContext();
		GalaxyModuleTurret[] availableTurrets = AvailableTurrets;
		foreach (GalaxyModuleTurret galaxyModuleTurret in availableTurrets)
		{
			if (!(galaxyModuleTurret.InstanciedTurret != null))
			{
				interpreterContext.Clear();
				interpreterContext.Register("TurretType", galaxyModuleTurret.TurretType);
				string factionDescriptorName = (string)EncounterShip.Ship.GetDescriptorNameFromType("ShipFaction");
				string factionPrefix = "ShipFaction";
				View.Assert(factionDescriptorName.StartsWith(factionPrefix));
				string shortAffinityMapping = factionDescriptorName.Substring(factionPrefix.Length);
				interpreterContext.Register("ShortAffinityMapping", shortAffinityMapping);
				interpreterContext.Register("SpecialType", EncounterShip.Ship.ShipDesign.CustomSkinName);
				GameObject prefab = mappingService.GetPrefab(null, "EncounterShipHatch", interpreterContext);
				galaxyModuleTurret.SpawnHatchIFN(prefab);
			}
		}
	}

	/// <summary>
	/// SetSelected(false) comes first so that Draw is unregistered from the shared renderer.
	/// Sections are released and destroyed immediately, then records are disposed, the follower is
	/// disposed and isIgnited is cleared.
	/// </summary>
	public override void Release()
	{
		SetSelected(false);
		base.Release();
		encounterShip = null;
		GalaxyEncounterFlotilla = null;
		for (int i = 0; i < sections.Count; i++)
		{
			sections[i].Release();
			UnityEngine.Object.DestroyImmediate(sections[i].gameObject);
		}
		sections.Clear();
		ReleaseSubParts();
		ClearDamagesRecords();
		if (MotionFollower != null)
		{
			MotionFollower.Dispose();
			MotionFollower = null;
		}
		ownedSquadrons.Clear();
		isIgnited = false;
	}

	/// <summary>
	/// Forwards its arguments to Docked handlers, with this ship as the sender.
	/// </summary>
	public void OnDocked(bool docked, GuiBattleCardHolderDockingRole role, IGuiBattleCardHolder dockHolder, Vector3 dockInitialPosition, GameEntityGUID matchGUID)
	{
		if (this.Docked != null)
		{
			this.Docked(this, new GuiBattleCardHolderDockedEventArgs(this, docked, role, dockHolder, dockInitialPosition, matchGUID));
		}
	}

	/// <summary>
	/// Reads through EncounterShip, so it needs a bound ship.
	/// </summary>
	public float GetPropertyValue(StaticString propertyName)
	{
		return EncounterShip.GetPropertyValue(propertyName);
	}

	/// <summary>
	/// Uses the follower's timeline while one exists, and the base implementation otherwise;
	/// actionId is not passed on.
	/// </summary>
	public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0u)
	{
		if (MotionFollower != null)
		{
			MotionFollower.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations);
		}
		else
		{
			base.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations);
		}
	}

	public override void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation)
	{
		if (MotionFollower != null)
		{
			MotionFollower.GetPositionAndRotationAtTime(time, offset, out position, out rotation);
		}
		else
		{
			base.GetPositionAndRotationAtTimeWithOffset(time, offset, out position, out rotation);
		}
	}

	/// <summary>
	/// Does nothing until Ignite has finished. After the base update it copies the pose to the
	/// transform and rebuilds the selection box.
	/// </summary>
	public override void UpdateEntity(double currentTime)
	{
		if (isIgnited)
		{
			base.UpdateEntity(currentTime);
			if (myTransform != null)
			{
				myTransform.position = Position;
				myTransform.rotation = Rotation;
			}
			UpdateSelectionFeeback();
		}
	}

	/// <summary>
	/// The previous pose is saved before Position and Rotation are overwritten; PositionDelta,
	/// RotationDelta and WorldPosition rely on it.
	/// </summary>
	public override void UpdatePositionAndRotation(double currentTime)
	{
		Vector3 followerPosition = MotionFollower.Position;
		lastPosition = Position;
		lastRotation = Rotation;
		if (FacingUpdateType == FacingType.FollowMotionBehaviour)
		{
			Rotation = MotionFollower.Rotation;
		}
		else
		{
			Vector3 moveStep = followerPosition - Position;
			// Steps with a squared length of about 1e-5 or less (roughly 0.003 units) keep the
			// previous rotation, so LookRotation never gets a near-zero direction.
			if (moveStep.sqrMagnitude > 9.9999997473787516E-06)
			{
				moveStep = moveStep.normalized;
				Rotation = Quaternion.LookRotation(moveStep, Vector3.up);
			}
		}
		Position = followerPosition;
		if (Position != lastPosition)
		{
			LastMove = Position - lastPosition;
		}
	}

	/// <summary>
	/// Adds this ship's alterations after the base ones.
	/// </summary>
	protected override void BuildAlterations()
	{
		base.BuildAlterations();
		AlterationController.AddAlteration(new Alteration_Arrival());
		AlterationController.AddAlteration(new Alteration_FX());
		AlterationController.AddAlteration(new Alteration_Destruction());
		AlterationController.AddAlteration(new Alteration_Stall());
		AlterationController.AddAlteration(new Alteration_PositionDamping());
		AlterationController.AddAlteration(new Alteration_RotationDamping());
		AlterationController.AddAlteration(new Alteration_RollUpdate());
		AlterationController.AddAlteration(new Alteration_UpdateProperty());
		AlterationController.AddAlteration(new Alteration_UpdateDescriptor());
		AlterationController.AddAlteration(new Alteration_UpdateShield());
		AlterationController.AddAlteration(new Alteration_UpdateFormationOffset());
	}

	/// <summary>
	/// Takes the first definition, in database order, whose IsValid accepts the ship's prerequisite
	/// context. When none matches, OwnedMetaFormation is left as it was.
	/// </summary>
	private void InitAssociatedMetaFormation()
	{
		IDatabase<SquadronMetaFormationDefinition> database = Databases.GetDatabase<SquadronMetaFormationDefinition>();
		SquadronMetaFormationDefinition[] values = database.GetValues();
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i].IsValid(encounterShip.PrerequisiteContext))
			{
				associatedMetaFormationDefinition = values[i];
				break;
			}
		}
		if (associatedMetaFormationDefinition != null)
		{
			OwnedMetaFormation = new SquadronMetaFormation(associatedMetaFormationDefinition, this);
		}
	}
}
