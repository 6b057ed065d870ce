/*
 * Manages one turret slot. It keeps a single instantiated turret object under its own transform,
 * plus a list of timed shoot orders, and turns the next order into a world-space aim point.
 * Loading needs the IHxFxSystem service for rendererContextIndex: Load tries to fetch it at once,
 * and otherwise a coroutine polls it every frame until Loaded is set. ChangeTurretPrefabIFN
 * instantiates straight away into an empty slot; otherwise it only records a pending switch.
 * Derived classes read that switch through the protected properties and clear it with
 * ForgetTurretPrefabChange. GetNextTurretShootOrder prunes expired orders, and PredictedPosition
 * aims at the target's predicted transform at the interpolated impact time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class GalaxyModuleTurret : GalaxyModule, IGalaxyModuleTurret
{
	public string Name
	{
		get
		{
			return base.gameObject.name;
		}
	}

	public int RendererContextIndex
	{
		get
		{
			return this.rendererContextIndex;
		}
	}

	public string TurretType
	{
		get
		{
			return this.turretType;
		}
	}

	public int OrderOfAppearance
	{
		get
		{
			return this.orderOfAppearance;
		}
	}

	public virtual float DeploymentDuration
	{
		get
		{
			return 0f;
		}
	}

	/// <summary>
	/// The setter passes a null prefab, so currentTurretPrefab is cleared. A later
	/// ChangeTurretPrefabIFN with any non-null prefab then counts as a change.
	/// </summary>
	public GameObject InstanciedTurret
	{
		get
		{
			return this.instanciedTurret;
		}
		set
		{
			this.SetInstanciedTurret(value, null);
		}
	}

	public string CurrentTurretPrefabName
	{
		get
		{
			// Empty when no prefab is recorded, for example after a turret was assigned through
			// InstanciedTurret.
			return (!(this.CurrentTurretPrefab != null)) ? string.Empty : this.CurrentTurretPrefab.name;
		}
	}

	/// <summary>
	/// Returns the same flag as WantToSwithTurretPrefab.
	/// </summary>
	protected bool WantToChangeTurret
	{
		get
		{
			return this.wantToSwitchTurretPrefab;
		}
	}

	protected bool WantToSwithTurretPrefab
	{
		get
		{
			return this.wantToSwitchTurretPrefab;
		}
	}

	protected GameObject SwithToThisTurretPrefab
	{
		get
		{
			return this.swithToThisTurretPrefab;
		}
	}

	protected GameObject CurrentTurretPrefab
	{
		get
		{
			return this.currentTurretPrefab;
		}
	}

	protected HxFxSystemComponentShurikenNewParticle ParticleAdder
	{
		get
		{
			return this.particleAdder;
		}
	}

	protected List<TurretShootOrder> TurretShootOrders
	{
		get
		{
			return this.turretShootOrders;
		}
	}

	public virtual void DeployIn(float time)
	{
	}

	public virtual void Sheathe()
	{
	}

	public virtual void ClearAllShootOrder()
	{
		this.turretShootOrders.Clear();
	}

	public virtual void MEventReady()
	{
	}

	public virtual void MEventShot(int value)
	{
	}

	public virtual void AddTurretShootOrder(TurretShootOrder turretShootOrder)
	{
		this.turretShootOrders.Add(turretShootOrder);
	}

	/// <summary>
	/// Returns true only when it changed state. A pending switch is retargeted; an empty slot is
	/// filled immediately; a live turret with a different prefab (null included) becomes a pending
	/// switch. Passing the prefab already in use returns false.
	/// </summary>
	public bool ChangeTurretPrefabIFN(GameObject turretPrefab)
	{
		if (this.wantToSwitchTurretPrefab)
		{
			if (this.swithToThisTurretPrefab != turretPrefab)
			{
				this.swithToThisTurretPrefab = turretPrefab;
				return true;
			}
		}
		else if (this.instanciedTurret == null)
		{
			// A null prefab on an empty slot does nothing and returns false.
			if (turretPrefab != null)
			{
				this.SetInstanciedTurret(UnityEngine.Object.Instantiate<GameObject>(turretPrefab), turretPrefab);
				return true;
			}
		}
		else if (turretPrefab != this.currentTurretPrefab)
		{
			// The live turret stays in place; only the wish to switch is recorded here.
			this.wantToSwitchTurretPrefab = true;
			this.swithToThisTurretPrefab = turretPrefab;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Acts only when the flag is set and no turret exists. The override prefab takes precedence
	/// over the argument. The hatch is created as a child of this transform, so
	/// SetInstanciedTurret's child purge removes it too.
	/// </summary>
	public void SpawnHatchIFN(GameObject hatchPrefab)
	{
		if (this.SpawnHatchIfNoWeaponInstanciated && this.instanciedTurret == null)
		{
			if (this.hatchPrefabOverride != null)
			{
				this.instanciedHatch = UnityEngine.Object.Instantiate<GameObject>(this.hatchPrefabOverride, base.transform, false);
			}
			else if (hatchPrefab != null)
			{
				this.instanciedHatch = UnityEngine.Object.Instantiate<GameObject>(hatchPrefab, base.transform, false);
			}
		}
	}

	public bool Activated()
	{
		return base.enabled;
	}

	public virtual void LateUpdate()
	{
	}

	/// <summary>
	/// Returns 0 until Load(IHxFxSystem) has cached the time parameter.
	/// </summary>
	public float CurrentTime()
	{
		return (!(this.hxFxSystemTimeParameter != null)) ? 0f : ((float)this.hxFxSystemTimeParameter.CurrentTime);
	}

	public float CurrentDeltaTime()
	{
		return (!(this.hxFxSystemTimeParameter != null)) ? 0f : this.hxFxSystemTimeParameter.CurrentDeltaTime;
	}

	public virtual IGalaxyTarget GetLastTarget()
	{
		return null;
	}

	/// <summary>
	/// The turret is destroyed here without calling OnTurretUnbinded.
	/// </summary>
	protected override void OnDestroy()
	{
		if (this.instanciedTurret != null)
		{
			UnityEngine.Object.DestroyImmediate(this.instanciedTurret);
			this.instanciedTurret = null;
			this.instanciedTurretAudioData = null;
		}
		base.OnDestroy();
	}

	protected override void Load()
	{
		// If the service is not available yet, loading is deferred to the polling coroutine, while
		// base.Load still runs below.
		if (!this.TryToGetServiceThenLoad())
		{
			base.StartCoroutine(this.WaitForRendererService());
		}
		// Falls back to any AudioEmitter among the children when none is assigned. Binding a
		// turret later replaces it.
		if (this.AudioEmitter == null)
		{
			this.AudioEmitter = base.GetComponentInChildren<AudioEmitter>();
		}
		base.Load();
	}

	protected override void AttemptToLoadWhileLoadCalledButNotYetLoaded()
	{
		// Retries the lookup; it does nothing while the service is still absent.
		this.TryToGetServiceThenLoad();
	}

	protected virtual void Load(IHxFxSystem fxSystem)
	{
		this.particleAdder = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentShurikenNewParticle>();
		this.hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
		Camera usedCamera = fxSystem.GetUsedCamera(this.rendererContextIndex);
		// Tests the module's layer bit in the camera mask. For example, layer 8 gives 1 << 8 =
		// 256; if bit 256 is missing from cullingMask, an error is logged, but loading still
		// completes.
		if ((1 << base.gameObject.layer & usedCamera.cullingMask) == 0)
		{
			Diagnostics.LogError("The turret module {0} has a layer ({1}), but the camera used ({2}) doesn't contains this layer", new object[]
			{
				base.name,
				LayerMask.LayerToName(base.gameObject.layer),
				usedCamera.name
			});
		}
		this.Loaded = true;
	}

	protected virtual void OnTurretUnbinded(GameObject instanciedTurret)
	{
	}

	protected virtual void OnTurretBinded(GameObject instanciedTurret)
	{
	}

	protected void ForgetTurretPrefabChange()
	{
		this.wantToSwitchTurretPrefab = false;
		this.swithToThisTurretPrefab = null;
	}

	/// <summary>
	/// The prefab is recorded even when value equals the current turret, in which case nothing else
	/// happens.
	/// </summary>
	protected void SetInstanciedTurret(GameObject value, GameObject prefab)
	{
		this.currentTurretPrefab = prefab;
		if (value != this.instanciedTurret)
		{
			if (this.instanciedTurret != null)
			{
				this.OnTurretUnbinded(this.instanciedTurret);
				UnityEngine.Object.DestroyImmediate(this.instanciedTurret, false);
				this.instanciedTurret = null;
			}
			// Every remaining child is destroyed, not just the old turret, so a hatch or any other
			// leftover object goes too.
			while (base.transform.childCount > 0)
			{
				UnityEngine.Object.DestroyImmediate(base.transform.GetChild(0).gameObject, false);
			}
			this.instanciedTurret = value;
			if (this.instanciedTurret != null)
			{
				// Setting transform.parent keeps the world transform and would change localScale,
				// so the prefab's own local scale is saved and restored.
				Vector3 localScale = this.instanciedTurret.transform.localScale;
				this.instanciedTurret.transform.parent = base.transform;
				this.instanciedTurret.transform.localPosition = Vector3.zero;
				this.instanciedTurret.transform.localRotation = Quaternion.identity;
				this.instanciedTurret.transform.localScale = localScale;
				this.instanciedTurret.SetActive(true);
				this.OnTurretBinded(this.instanciedTurret);
				// Becomes null if the turret has no AudioEmitter of its own.
				this.AudioEmitter = this.instanciedTurret.GetComponent<AudioEmitter>();
				this.instanciedTurretAudioData = this.instanciedTurret.GetComponent<ModuleTurretAudioData>();
				// A hatch only fills an empty slot, so its reference is dropped once a turret is
				// bound.
				if (this.instanciedHatch != null)
				{
					UnityEngine.Object.DestroyImmediate(this.instanciedHatch, false);
					this.instanciedHatch = null;
				}
			}
		}
	}

	/// <summary>
	/// Removes only the first entry equal to the argument; later duplicates stay in the list.
	/// </summary>
	protected void RemoveShootOrder(TurretShootOrder turretShootOrder)
	{
		for (int i = 0; i < this.turretShootOrders.Count; i++)
		{
			if (this.turretShootOrders[i] == turretShootOrder)
			{
				this.turretShootOrders.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// The list is not sorted, so the result is the earliest-added order that has not yet expired,
	/// or null when none remain.
	/// </summary>
	protected TurretShootOrder GetNextTurretShootOrder(float currentTime)
	{
		this.RemoveOldShootOrder(currentTime);
		return (this.turretShootOrders.Count <= 0) ? null : this.turretShootOrders[0];
	}

	protected float GetNextImpactTime(TurretShootOrder nextTurretShootOrder, float currentTime)
	{
		// This is the fraction of the shoot window elapsed, using a divisor of at least 0.1. With
		// shooting from 10 to 12 and currentTime 11 the fraction is 0.5, so impact times 13..15
		// give 14.
		float elapsedFraction = (currentTime - nextTurretShootOrder.StartShootTime) / Math.Max(0.1f, nextTurretShootOrder.EndShootTime - nextTurretShootOrder.StartShootTime);
		float progress = Math.Max(0f, Math.Min(1f, elapsedFraction));
		float startTime = nextTurretShootOrder.StartImpactTime;
		float endTime = nextTurretShootOrder.EndImpactTime;
		// Beams hit while firing, so the shoot window itself is interpolated: the same example
		// gives 11.
		if (nextTurretShootOrder.GalaxyWeaponDefinition.WeaponType == GalaxyWeaponDefinition.WeaponTypeEnum.Beam)
		{
			startTime = nextTurretShootOrder.StartShootTime;
			endTime = nextTurretShootOrder.EndShootTime;
		}
		return startTime * (1f - progress) + endTime * progress;
	}

	protected Vector3 PredictedPosition(TurretShootOrder nextTurretShootOrder, float currentTime)
	{
		// Alignment orders ignore the target and aim 500 units along the direction.
		// TransformVector also applies this transform's scale.
		if (nextTurretShootOrder.IsAlignementOrder)
		{
			Vector3 alignementDirection = nextTurretShootOrder.AlignementDirection;
			if (nextTurretShootOrder.AlignementDirectionIsLocal)
			{
				alignementDirection = base.transform.TransformVector(alignementDirection);
			}
			return base.transform.position + alignementDirection * 500f;
		}
		// This is the same window fraction as in GetNextImpactTime, but with a 0.0001 floor on the
		// divisor.
		float t = Math.Max(0f, Math.Min(1f, (currentTime - nextTurretShootOrder.StartShootTime) / Math.Max(0.0001f, nextTurretShootOrder.EndShootTime - nextTurretShootOrder.StartShootTime)));
		Vector3 dispersion = Vector3.Lerp(nextTurretShootOrder.StartRandomDispersion, nextTurretShootOrder.EndRandomDispersion, t);
		Vector3 aimPoint = Vector3.zero;
		// The miss decision is a fixed threshold on MissProportion, not a random draw.
		bool isMiss = nextTurretShootOrder.MissProportion > 0.5;
		float nextImpactTime = this.GetNextImpactTime(nextTurretShootOrder, currentTime);
		// The returned matrix maps the target's local frame to world space at the impact time;
		// every aim point below is built in that local frame.
		Matrix4x4 predictedPositionInfo = nextTurretShootOrder.Target.GetPredictedPositionInfo(nextImpactTime, nextImpactTime - currentTime);
		if (isMiss)
		{
			Bounds outerBounds = nextTurretShootOrder.Target.GetOuterBounds(0f);
			Vector3 targetCenter = predictedPositionInfo.MultiplyPoint(Vector3.zero);
			Vector3 axisX = predictedPositionInfo.MultiplyVector(Vector3.right).normalized;
			Vector3 axisY = predictedPositionInfo.MultiplyVector(Vector3.up).normalized;
			Vector3 axisZ = predictedPositionInfo.MultiplyVector(Vector3.forward).normalized;
			Vector3 toTurret = (base.transform.position - targetCenter).normalized;
			float dotX = Vector3.Dot(toTurret, axisX);
			float dotY = Vector3.Dot(toTurret, axisY);
			float dotZ = Vector3.Dot(toTurret, axisZ);
			float absDotX = Math.Abs(dotX);
			float absDotY = Math.Abs(dotY);
			float absDotZ = Math.Abs(dotZ);
			// On ties X wins over Y, and Y over Z, because the switch tests facesX first.
			bool facesX = absDotX >= absDotY && absDotX >= absDotZ;
			bool facesY = absDotY >= absDotX && absDotY >= absDotZ;
			bool facesZ = absDotZ >= absDotX && absDotZ >= absDotY;
			Vector3 extents = outerBounds.extents;
			Vector3 min = outerBounds.min;
			Vector3 max = outerBounds.max;
			Vector3 boxMin = min;
			Vector3 boxMax = max;
			// Shifting by two extents moves the box one full width sideways. For example, z from
			// -3..3 with extents 3 and shift -2 becomes -9..-3, just beside the target.
			float sideShift = (nextTurretShootOrder.StartRandomDispersion.x <= 0.5f) ? -2 : 2;
			switch (((!facesX) ? ((!facesY) ? ((!facesZ) ? 0 : 3) : 2) : 1))
			{
			case 1:
				// The box is flattened onto the face nearest the turret. It is then shifted along
				// the axis least aligned with the line of sight, so the shot visibly passes beside
				// the target.
				if (dotX > 0f)
				{
					boxMin.x = max.x;
				}
				else
				{
					boxMax.x = min.x;
				}
				if (absDotY > absDotZ)
				{
					boxMin.z += sideShift * extents.z;
					boxMax.z += sideShift * extents.z;
				}
				else
				{
					boxMin.y += sideShift * extents.y;
					boxMax.y += sideShift * extents.y;
				}
				break;
			case 2:
				if (dotY > 0f)
				{
					boxMin.y = max.y;
				}
				else
				{
					boxMax.y = min.y;
				}
				if (absDotX > absDotZ)
				{
					boxMin.z += sideShift * extents.z;
					boxMax.z += sideShift * extents.z;
				}
				else
				{
					boxMin.x += sideShift * extents.x;
					boxMax.x += sideShift * extents.x;
				}
				break;
			case 3:
				if (dotZ > 0f)
				{
					boxMin.z = max.z;
				}
				else
				{
					boxMax.z = min.z;
				}
				if (absDotX > absDotY)
				{
					boxMin.y += sideShift * extents.y;
					boxMax.y += sideShift * extents.y;
				}
				else
				{
					boxMin.x += sideShift * extents.x;
					boxMax.x += sideShift * extents.x;
				}
				break;
			}
			Vector3 boxSize = boxMax - boxMin;
			// Dispersion components act as fractions across the box: 0 gives the min corner, 1 the
			// max corner.
			aimPoint = boxMin + new Vector3(boxSize.x * dispersion.x, boxSize.y * dispersion.y, boxSize.z * dispersion.z);
		}
		else
		{
			IGalaxyModuleSection targetSection = nextTurretShootOrder.TargetSection;
			// A targeted section uses its own inner bounds, which are then mapped by
			// CenterToSectionMatrix into the target's frame.
			Bounds bounds = (targetSection == null) ? nextTurretShootOrder.Target.GetInnerBounds(0f) : targetSection.InnerBounds;
			Vector3 boundsMin = bounds.min;
			Vector3 boundsSize = bounds.max - bounds.min;
			aimPoint = boundsMin + new Vector3(boundsSize.x * dispersion.x, boundsSize.y * dispersion.y, boundsSize.z * dispersion.z);
			if (targetSection != null)
			{
				aimPoint = targetSection.CenterToSectionMatrix.MultiplyPoint(aimPoint);
			}
		}
		return predictedPositionInfo.MultiplyPoint(aimPoint);
	}

	/// <summary>
	/// Only orders whose end time is strictly before currentTime are removed; the index advances
	/// only when nothing is removed at it.
	/// </summary>
	private void RemoveOldShootOrder(float currentTime)
	{
		int index = 0;
		while (index < this.turretShootOrders.Count)
		{
			TurretShootOrder turretShootOrder = this.turretShootOrders[index];
			if (turretShootOrder.EndShootTime < currentTime)
			{
				this.turretShootOrders.RemoveAt(index);
			}
			else
			{
				index++;
			}
		}
	}

	private bool TryToGetServiceThenLoad()
	{
		IHxFxSystem hxFxSystem = Services.GetService<IHxFxSystem>(this.rendererContextIndex);
		if (hxFxSystem != null)
		{
			this.Load(hxFxSystem);
			return true;
		}
		return false;
	}

	private IEnumerator WaitForRendererService()
	{
		int warnIndex = 0;
		// Warnings fire at 100, 200, 400, 800 and later failed polls, because the divisor doubles
		// after each warning.
		int warnLoopWarning = 0x64;
		// The loop stops once loading succeeds, which sets Loaded, or when LoadCalled becomes
		// false. A success skips the yield and ends the loop on the next check.
		while (!this.Loaded && this.LoadCalled)
		{
			if (!this.TryToGetServiceThenLoad())
			{
				warnIndex++;
				if (warnIndex % warnLoopWarning == 0)
				{
					warnLoopWarning *= 2;
					Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", new object[]
					{
						typeof(IHxFxSystem).ToString(),
						RendererContext.ToString(this.RendererContextIndex),
						base.GetType().ToString(),
						base.gameObject.name,
						warnIndex
					});
				}
				yield return null;
			}
		}
		yield break;
	}

	/// <summary>
	/// This is read from the bound turret and cleared when the turret is destroyed.
	/// </summary>
	protected ModuleTurretAudioData instanciedTurretAudioData;

	/// <summary>
	/// Selects both the service context and the camera checked in Load.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private int rendererContextIndex = 1;

	[SerializeField]
	private string turretType = "Small";

	[SerializeField]
	private int orderOfAppearance;

	[SerializeField]
	private GameObject hatchPrefabOverride;

	[SerializeField]
	private bool SpawnHatchIfNoWeaponInstanciated;

	private HxFxSystemComponentShurikenNewParticle particleAdder;

	private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;

	/// <summary>
	/// Kept in insertion order; expired entries are pruned only by GetNextTurretShootOrder.
	/// </summary>
	private List<TurretShootOrder> turretShootOrders = new List<TurretShootOrder>();

	private GameObject instanciedTurret;

	private GameObject instanciedHatch;

	/// <summary>
	/// A pending switch: set by ChangeTurretPrefabIFN and cleared by ForgetTurretPrefabChange.
	/// </summary>
	private bool wantToSwitchTurretPrefab;

	private GameObject swithToThisTurretPrefab;

	private GameObject currentTurretPrefab;
}
