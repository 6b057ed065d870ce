/*
 * Fires test volleys from a set of module turrets at a chosen target, driven frame by frame from
 * Update. Each frame it first waits for the effects system's time parameter. It rebuilds the list
 * of child turrets matching the type filters whenever the first child object changes, and pushes a
 * new prefab to the turrets when the prefab field changes. Once the previous volley's stop time
 * has passed and a target holding a GalaxyTarget is set, it schedules the next volley. The
 * volley's ShootCount is split across activated turrets, projectile travel time is estimated from
 * the target's predicted position, and each turret gets a TurretShootOrder with staggered times
 * for two segments. Start must run before Update, because Load creates the random generator and
 * the weak reference that Update reads.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;

using UnityEngine;

#endregion

public class GalaxyModuleTurretTester : HxFxBehaviour
{
	#region Enums

	/// <summary>
	/// Each value reaches the shoot orders as its name through ToString, so renaming a member
	/// changes the section string the turrets receive.
	/// </summary>
	public enum SectionName
	{
		Core = 0,
		Front = 1,
		FrontLeft = 2,
		Left = 3,
		BackLeft = 4,
		Back = 5,
		BackRight = 6,
		Right = 7,
		FrontRight = 8
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// The backing field is serialized but hidden in the inspector; with no target set, FindTarget
	/// returns null and no new volley is planned.
	/// </summary>
	public GameObject Target
	{
		get
		{
			return this.target;
		}

		set
		{
			this.target = value;
		}
	}

	#endregion

	#region Public Methods and Operators

	/// <summary>
	/// The loaded flag keeps a repeated Start from replacing the random generator or the weak
	/// reference.
	/// </summary>
	public void Start()
	{
		if (!this.loaded)
		{
			this.Load();
		}
	}

	public void Update()
	{
		// The whole frame is skipped until the effects system for rendererContextIndex exists.
		// Once found, the time parameter is cached and not looked up again; if it comes back null,
		// CurrentTime falls back to Time.time.
		if (this.hxFxSystemTimeParameter == null)
		{
			IHxFxSystem hxFxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(this.rendererContextIndex);
			if (hxFxSystem != null)
			{
				this.hxFxSystemTimeParameter = hxFxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
			}
			else
			{
				return;
			}
		}

		// The first child is tracked weakly as a signal that the turret hierarchy was swapped. A
		// collected child, a child appearing where none was tracked, or a different first child
		// all drop the turret list so it is rebuilt below.
		if (this.firstChildWeakRef.IsAlive == false)
		{
			this.firstChildWeakRef.Target = null;
			this.galaxyTurrets = null;
		}
		if (this.transform.childCount > 0)
		{
			if (this.firstChildWeakRef.Target == null)
			{
				this.galaxyTurrets = null;
			}
			else if (this.firstChildWeakRef.Target != this.transform.GetChild(0).gameObject)
			{
				this.galaxyTurrets = null;
			}
		}
		if (this.galaxyTurrets == null)
		{
			// The current first child is stored before rebuilding so the next frame compares
			// against it; with no children the reference is cleared.
			this.firstChildWeakRef.Target = this.transform.childCount > 0 ? this.transform.GetChild(0).gameObject : null;
			this.InitGalaxyTurrets();
		}
		else if (this.turretPrefabUsed != this.turretPrefab)
		{
			// This is only reached with a live list; a changed prefab field is pushed to every
			// cached turret without rescanning the children.
			this.UpdateGalaxyTurretPrefab();
		}
		// With no matching turrets there is nothing to shoot, and firstValidDataForNextShoot stays
		// unchanged.
		if (this.galaxyTurrets.Count == 0)
		{
			return;
		}

		// firstValidDataForNextShoot holds the stop time of the last scheduled volley, so a new
		// volley is planned only after the previous one ends.
		if (this.CurrentTime() > this.firstValidDataForNextShoot)
		{
			IGalaxyTarget galaxyTarget = this.FindTarget();
			if (galaxyTarget != null)
			{
				// Example: at time 10 with TimeBeforeShoot 1, TimeBeforeFirstShoot 2 and
				// ShootDuration 1, the first volley starts at 13 and stops at 14. Later volleys
				// skip the extra 2 seconds because orderCount is then non-zero.
				float delayBeforeFirstShoot = this.orderCount == 0 ? this.TimeBeforeFirstShoot : 0f;
				float weaponStartTime = Math.Max(this.CurrentTime() + this.TimeBeforeShoot + delayBeforeFirstShoot, this.firstValidDataForNextShoot);
				float weaponStopTime = weaponStartTime + this.ShootDuration;
				// The schedule advances here even if no turret is activated or no weapon
				// definition is found below, so such a volley is skipped rather than retried.
				this.orderCount++;
				this.firstValidDataForNextShoot = weaponStopTime;
				int activatedTurretCount = 0;
				for (int index = 0; index < this.galaxyTurrets.Count; index++)
				{
					if (this.galaxyTurrets[index].Activated())
					{
						activatedTurretCount++;
					}
				}
				if (activatedTurretCount > 0)
				{
					// This is ceiling division. For example, ShootCount 7 over 3 activated turrets
					// gives 7/3 = 2, and since 2*3 = 6 < 7 it becomes 3; the loop below then hands
					// out 3, 3 and 1 through shootsRemaining.
					int shootPerTurretCount = this.ShootCount / activatedTurretCount;
					if (shootPerTurretCount * activatedTurretCount < this.ShootCount)
					{
						shootPerTurretCount++;
					}

					// The GalaxyWeaponDefinition component is cached per weaponDefinition object
					// and resolved again only when that field changes, so each error below is
					// logged once per change. If the field was never set, the cache stays empty
					// and no orders are issued, with no log.
					if (this.galaxyWeaponDefinitionComponentOwner != this.weaponDefinition)
					{
						this.galaxyWeaponDefinitionComponentOwner = this.weaponDefinition;
						this.galaxyWeaponDefinitionComponent = null;
						if (this.galaxyWeaponDefinitionComponentOwner != null)
						{
							this.galaxyWeaponDefinitionComponent = this.galaxyWeaponDefinitionComponentOwner.GetComponent<GalaxyWeaponDefinition>();
							if (this.galaxyWeaponDefinitionComponent == null)
							{
								View.LogError("Unable to find a component GalaxyWeaponDefinition in object {0} referenced by {1}", this.galaxyWeaponDefinitionComponentOwner.name, this.name);
							}
						}
						else
						{
							View.LogError("WeaponDefinition is not defined in in object {0}", this.name);
						}
					}
					if (this.galaxyWeaponDefinitionComponent != null)
					{
						// The target's predicted transform at the current time is reduced to its
						// origin point. Distance from this object divided by ProjectileSpeed gives
						// travel time; for example, 50 units at speed 25 adds 2 seconds to each
						// hit time.
						Matrix4x4 predictedPosition = galaxyTarget.GetPredictedPositionInfo(this.CurrentTime(), 0f);
						Vector3 targetLocalPosition = predictedPosition.MultiplyPoint(Vector3.zero);
						
						float approxDistance = (targetLocalPosition - this.transform.position).magnitude;
						float travelDuration = approxDistance / this.galaxyWeaponDefinitionComponent.ProjectileSpeed;
						
						// Each turret's firing window is ShootDuration divided by its shot count,
						// capped at 90 percent. With ShootDuration 1 and 3 shots the window is
						// 0.333, and the second segment starts 0.667 after weaponStartTime.
						float approxShootDuration = this.ShootDuration * Math.Min(0.9f, 1f / shootPerTurretCount);
						float waitInBetween = this.ShootDuration - approxShootDuration;
						float noWeaponStartTimeSecondSegment = weaponStartTime + waitInBetween;
						
						// Starts are staggered by the window divided by all turrets, not just
						// activated ones, and timeShift uses the index in the full list. With 4
						// turrets and a 0.333 window, turret 2 is shifted by about 0.167.
						float weaponStartTimeDelta = this.galaxyTurrets.Count > 0 ? (approxShootDuration / this.galaxyTurrets.Count) : 0f;

						float hitTime = (weaponStartTime + travelDuration);
						float hitTimeSecondSegment = noWeaponStartTimeSecondSegment + travelDuration;

						// A miss also sets the ignore-shield flag, and the order then receives 1
						// as its miss value.
						int flags = 
								((this.miss || this.ignoreShield) ? TurretShootOrder.FlagIgnoreShield : 0)
								| (this.stoppedByShield ? TurretShootOrder.FlagStoppedByShield : 0)
								| (this.miss ? TurretShootOrder.FlagMissTarget : 0);

						int shootsRemaining = this.ShootCount;
						
						for (int index = 0; index < this.galaxyTurrets.Count; index++)
						{
							if (this.galaxyTurrets[index].Activated())
							{
								int turretShootCount = Math.Min(shootsRemaining, shootPerTurretCount);

								// Damage vector components lie in [0, 1) and come from the
								// generator seeded in Load.
								Vector3 damageVector = new Vector3((float)this.random.NextDouble(), (float)this.random.NextDouble(), (float)this.random.NextDouble());
								Vector3 damageVectorSecondSegment = new Vector3((float)this.random.NextDouble(), (float)this.random.NextDouble(), (float)this.random.NextDouble());

								float timeShift = (index * weaponStartTimeDelta);
								
								TurretShootOrder turretTestShootOrder = new TurretShootOrder(galaxyTarget,
										this.sectionName.ToString(),
										this.galaxyWeaponDefinitionComponent,
										weaponStartTime + timeShift,
	
										damageVector,
										hitTime + timeShift,
										noWeaponStartTimeSecondSegment + timeShift,
	
										damageVectorSecondSegment,
										hitTimeSecondSegment + timeShift,
										turretShootCount,
										this.miss ? 1f : 0f,
	
										flags
										);
	
								galaxyTurrets[index].AddTurretShootOrder(turretTestShootOrder);
								shootsRemaining -= turretShootCount;
							}
						}
					}
				}
			}
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// This is the time base for all scheduling: the effects system's clock when cached, otherwise
	/// Unity's Time.time.
	/// </summary>
	protected float CurrentTime()
	{
		return this.hxFxSystemTimeParameter != null ? (float)this.hxFxSystemTimeParameter.CurrentTime : Time.time;
	}

	private IGalaxyTarget FindTarget()
	{
		if (this.Target == null)
		{
			return null;
		}
		// GetComponentInChildren also checks the Target object itself.
		GalaxyTarget galaxyTarget = this.Target.GetComponentInChildren<GalaxyTarget>();
		return galaxyTarget;
	}

	private void InitGalaxyTurrets()
	{
		// The true argument includes inactive children. Because of the break, a turret is added at
		// most once even if several filters match, and it is loaded and given the current prefab
		// before it can receive orders.
		GalaxyModuleTurret[] galaxyModulesTurrets = this.GetComponentsInChildren<GalaxyModuleTurret>(true);
		if (this.galaxyTurrets == null)
		{
			this.galaxyTurrets = new List<IGalaxyModuleTurret>();
		}
		else
		{
			this.galaxyTurrets.Clear();
		}
		for (int galaxyModulesTurretIndex = 0; galaxyModulesTurretIndex < galaxyModulesTurrets.Length; galaxyModulesTurretIndex++)
		{
			GalaxyModuleTurret galaxyModuleTurret = galaxyModulesTurrets[galaxyModulesTurretIndex];
			for (int index = 0; index < this.turretFilters.Length; index++)
			{
				if (galaxyModuleTurret.TurretType == this.turretFilters[index])
				{
					this.galaxyTurrets.Add(galaxyModuleTurret);
					galaxyModuleTurret.ForceLoadIFN();
					galaxyModuleTurret.ChangeTurretPrefabIFN(this.turretPrefab);
					break;
				}
			}
		}
	}

	private void UpdateGalaxyTurretPrefab()
	{
		// The applied prefab is recorded first, so Update stops calling this until the field
		// changes again.
		this.turretPrefabUsed = this.turretPrefab;
		if (this.galaxyTurrets == null)
		{
			return;
		}

		for (int turretIndex = 0; turretIndex < this.galaxyTurrets.Count; turretIndex++)
		{
			this.galaxyTurrets[turretIndex].ChangeTurretPrefabIFN(this.turretPrefab);
		}
	}

	private void Load()
	{
		if (this.random == null)
		{
			// The managed generator is seeded from Unity's random in 0..32766.
			this.random = new System.Random(UnityEngine.Random.Range(0, 32767));
		}
		if (this.firstChildWeakRef == null)
		{
			this.firstChildWeakRef = new WeakReference(null);
		}
		if (this.transform.childCount > 0)
		{
			// This primes the weak reference with the first child that Update compares against.
			this.firstChildWeakRef.Target = this.transform.GetChild(0).gameObject;
		}
		this.loaded = true;
	}

	private void Unload()
	{
		this.firstValidDataForNextShoot = -1f;
		this.hxFxSystemTimeParameter = null;
		this.galaxyTurrets = null;
		this.galaxyWeaponDefinitionComponentOwner = null;
		this.galaxyWeaponDefinitionComponent = null;
		this.orderCount = 0;
		this.turretPrefabUsed = null;
		this.random = null;
		this.firstChildWeakRef = null;
		this.loaded = false;
	}

	#endregion

	#region Fields

	/// <summary>
	/// Total shots per volley across all activated turrets.
	/// </summary>
	public int ShootCount = 1;

	/// <summary>
	/// Length of a volley in CurrentTime units; also the span used to place the second segment.
	/// </summary>
	public float ShootDuration = 1f;

	public float TimeBeforeShoot = 1f;

	/// <summary>
	/// Extra delay added only while orderCount is 0.
	/// </summary>
	public float TimeBeforeFirstShoot = 2f;

	[SerializeField]
	private int rendererContextIndex = 1;

	[SerializeField]
	private string[] turretFilters = new string[] { "Small" };

	[SerializeField]
	private GameObject weaponDefinition;

	[SerializeField]
	private GameObject turretPrefab;

	[SerializeField]
	private SectionName sectionName;

	[SerializeField]
	private bool ignoreShield;

	[SerializeField]
	private bool stoppedByShield;

	[SerializeField]
	private bool miss;

	[SerializeField]
	[HideInInspector]
	private GameObject target;

	private float firstValidDataForNextShoot = -1f;

	private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;

	private List<IGalaxyModuleTurret> galaxyTurrets;

	/// <summary>
	/// The object whose component is cached below; it is compared against weaponDefinition on each
	/// volley.
	/// </summary>
	private GameObject galaxyWeaponDefinitionComponentOwner;

	private GalaxyWeaponDefinition galaxyWeaponDefinitionComponent;

	private System.Random random;

	/// <summary>
	/// Held weakly so tracking the first child does not keep it alive.
	/// </summary>
	private WeakReference firstChildWeakRef;

	/// <summary>
	/// Counts volleys planned so far; it is only tested for zero.
	/// </summary>
	private int orderCount;

	private GameObject turretPrefabUsed;

	#endregion
}
