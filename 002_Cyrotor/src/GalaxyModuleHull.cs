/*
 * Runs a ship hull's two time-driven state machines, one for arrival and one for deployment, and
 * mirrors their states onto render layers, colliders, particle shooters, the animator and a
 * scan-view battle renderer. Load gathers the animator, main collider, renderers and particle
 * shooters, then keeps polling until the FX system and scan-view services exist, and only then
 * sets Loaded. After that, each Update pushes the FX clock into a shared material property block
 * and steps both machines until they stop changing. All dates are absolute FX-system times set by
 * OnArriveIn, OnLeaveIn, DeployIn and OnDeactivateIn, and float.MaxValue means never. Damage links
 * to other hulls follow a pass protocol: StartTargetPass, then AddTarget for each current target,
 * then EndTargetPass.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using Object = UnityEngine.Object;
using Diagnostics = Cyrotor.Diagnostics;

#endregion

public class GalaxyModuleHull : GalaxyModule {
  /// <summary>
  /// Arrival lifecycle. Entry lasts until a renderer is known. Loaded waits for a first schedule.
  /// Arriving, Idle, Leaving and Deactivated count as present in the encounter, and NotThere means
  /// absent.
  /// </summary>
  public enum HullArrivedStateEnum {
    Entry = 0,
    Loaded,
    NotThere,
    Arriving,
    Idle,
    Deactivated,
    Leaving
  }

  /// <summary>
  /// Deploying and Undeploying each last deploymentTime, measured from
  /// deploymentStartAnimationDate.
  /// </summary>
  public enum HullDeployedStateEnum {
    Entry = 0,
    Deploying,
    Deployed,
    Undeploying,
    NotDeployed
  }

  /// <summary>
  /// The value is cast to int for GPUHullData.Size, so reordering members changes what the scan
  /// view receives.
  /// </summary>
  public enum HullSizeEnum {
    Small = 0,
    Medium,
    Large,
    VeryLarge
  }

  /// <summary>
  /// One damage link from OwnerHull to TargetHull, registered with the scan-view renderer. The
  /// displayed figures ease toward the real ones, so a link fades in and out instead of jumping.
  /// </summary>
  public class TargetInfos {
    /// <summary>
    /// Shared by every instance; this is the exponential approach rate per second of FX time.
    /// </summary>
    public static float DpsAnimationSpeed = 3f;

    public GalaxyModuleHull OwnerHull;
    public GalaxyModuleHull TargetHull;
    public float DisplayedDps;
    public float DisplayedTotalDamage;
    public float Dps;
    public float TotalDamage;
    /// <summary>
    /// -1 means the link is not registered with the scan-view renderer.
    /// </summary>
    public int InternalScanViewIndex = -1;

    /// <summary>
    /// Hull indices are only written while the hull is present. Otherwise the struct keeps whatever
    /// index it already held.
    /// </summary>
    public void UpdateGPUShipTargetingData(ref ScanViewBattleRenderer.GPUShipTargetingData targetingData, float dt) {
      if (OwnerHull != null && OwnerHull.arrivedStatusState != HullArrivedStateEnum.NotThere) {
        targetingData.SourceHullIndex = OwnerHull.scanViewInternalIndex;
      }
      if (TargetHull != null && TargetHull.arrivedStatusState != HullArrivedStateEnum.NotThere) {
        targetingData.DestinationHullIndex = TargetHull.scanViewInternalIndex;
      }

      // Framerate-independent smoothing: with dt = 1/60, t = exp(-0.05) ≈ 0.951. So Dps 100 with
      // DisplayedDps 0 becomes 4.88 after one frame and closes about 4.9% of the remaining gap
      // each frame.
      float t = Mathf.Exp(-DpsAnimationSpeed*dt);
      DisplayedDps = Dps + (DisplayedDps - Dps)*t;
      DisplayedTotalDamage = TotalDamage + (DisplayedTotalDamage - TotalDamage)*t;
      targetingData.Dps = DisplayedDps;
      targetingData.TotalDamage = DisplayedTotalDamage;
    }
  }

  /// <summary>
  /// Initial capacity of targets. It doubles whenever a new target does not fit.
  /// </summary>
  private static readonly int BaseTargetCount = 4;

  public static readonly string ColliderIndexMaterialPropertyName = "_ColliderIndex";
  public static readonly string DeactivateTimePropertyName = "_DeactivateTime";
  public static readonly string CurrentTimePropertyName = "_CurrentTime";
  public static readonly string MainLogoPathFormat = "ShipLivery/MainLogo/MainLogo_{0}";
  /// <summary>
  /// Shader property ids are looked up on first use and cached for all hulls; -1 means not looked
  /// up yet.
  /// </summary>
  private static int colliderIndexMaterialPropertyNameId = -1;
  private static int deactivateTimePropertyNameId = -1;
  private static int currentTimePropertyNameId = -1;


  /// <summary>
  /// Animator parameter names are hashed in Load. An empty name leaves its id at -1.
  /// </summary>
  [SerializeField]
  private string animatorPropertyNameDeployment = "TriggerDeployment";


  [SerializeField]
  private string animatorPropertyNameWarp = "BoolWarp";

  [SerializeField]
  private string animatorPropertyNameMove = "BoolMove";

  /// <summary>
  /// When non-empty, this bool parameter is set from the ShipDesign status modifier each time
  /// deployment starts.
  /// </summary>
  [SerializeField]
  private string animatorPropertyShipDesign = string.Empty;

  /// <summary>
  /// Length in FX seconds of both the deploy and the undeploy phases.
  /// </summary>
  [SerializeField] private float deploymentTime = 3f;

  /// <summary>
  /// Time after arriveInTime during which the hull stays Arriving before it becomes Idle.
  /// </summary>
  [SerializeField] private float arrivingTime = 2f;

  /// <summary>
  /// Path below the animator transform to the object whose HxFxCollider ParameterIndex is written
  /// into the renderers' material block.
  /// </summary>
  [SerializeField] private string mainColliderObjectName = "Dummy_Root/Base";

  [SerializeField]
  private HullSizeEnum hullSize = HullSizeEnum.Medium;


  /// <summary>
  /// When set, GPUHullData.IsVisible stays false, so the scan view does not show this hull.
  /// </summary>
  [SerializeField]
  private bool hideScanViewHullData;

  private ScanViewBattleRenderer scanViewRenderer;
  private GalaxyModuleShield shield;
  /// <summary>
  /// Entries [0, currentTargetPassCount) are live links. Entries beyond that are spare TargetInfos
  /// objects, reused by AddTarget.
  /// </summary>
  private TargetInfos[] targets;
  private int currentTargetPassCount;
  private GameObject scanViewIcon;
  /// <summary>
  /// Cleared whenever the icon or empire changes, so the next UpdateGPUData recolours the icon
  /// once.
  /// </summary>
  private bool isPlayerEmpireIsSettedOnScanViewIcon;

  /// <summary>
  /// Only exposed through DisappearanceDelayAfterDestruction; nothing in this class reads it.
  /// </summary>
  [SerializeField] private double disappearanceDelayAfterDestruction;

  /// <summary>
  /// If true, every Renderer in the children, including inactive ones, is driven. Otherwise only
  /// the Renderer on this object is.
  /// </summary>
  [SerializeField]
  private bool searchHullRendererInChildrenToo;

  private int animatorPropertyNameDeploymentId = -1;
  private int animatorPropertyNameWarpId = -1;
  private int animatorPropertyNameMoveId = -1;
  private Animator hullAnimator;
  private Renderer hullRenderer;
  private Renderer[] hullRenderers;
  private HullArrivedStateEnum arrivedStatusState = HullArrivedStateEnum.Entry;
  private HullDeployedStateEnum deployementStatusState = HullDeployedStateEnum.Entry;
  /// <summary>
  /// Until a schedule call sets this, the Loaded state does not advance.
  /// </summary>
  private bool statusDefined;
  private float deploymentStartAnimationDate;
  /// <summary>
  /// Absolute FX times: arrival start, leave start, fully gone, deployment and deactivation.
  /// float.MaxValue means never.
  /// </summary>
  private float arriveInTime = float.MaxValue;
  private float leavingInTime = float.MaxValue;
  private float leaveInTime = float.MaxValue;
  private float deployInTime = float.MaxValue;
  private float deactivateInTime = float.MaxValue;

  /// <summary>
  /// Clock source. While it is null, CurrentTime returns 0.
  /// </summary>
  private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;

  private List<HxFxParticleShooter> hullParticleShooters = new List<HxFxParticleShooter>();
  private List<HxFxParticleShooter> logoParticleShooters = new List<HxFxParticleShooter>();
  /// <summary>
  /// Shooters tagged as neither hull, logo, destruction nor weapon. They are switched off when the
  /// hull finishes leaving.
  /// </summary>
  private List<HxFxParticleShooter> allButDestructionParticleShooters = new List<HxFxParticleShooter>();
  /// <summary>
  /// Last enabled state applied to the hull and logo shooters, so they are only toggled when it
  /// changes or when forced.
  /// </summary>
  private bool particleShooterAreEnabled = true;

  private HxFxCollider baseBoneCollider;
  /// <summary>
  /// One block shared by the current time, deactivate time and collider index, and applied to all
  /// hull renderers together.
  /// </summary>
  private MaterialPropertyBlock rendererMaterialPropertyBlock;

  private string mainLogoName = string.Empty;
  private Color mainLogoColor = Color.white;
  /// <summary>
  /// Compared with the player empire index in UpdateGPUData to pick the icon colour and the
  /// IsPlayerEmpire flag.
  /// </summary>
  private int empireIndex;


  private ServiceLoader<IHxFxSystem> hxFxSystemLoader;
  private ServiceLoader<ScanViewBattleRenderer> scanViewRendererLoader;

  /// <summary>
  /// Index returned by RegisterHull; -1 before registration. It is passed by ref when
  /// unregistering.
  /// </summary>
  private int scanViewInternalIndex = -1;

  /// <summary>
  /// Service context used for both service lookups.
  /// </summary>
  [SerializeField] [HideInInspector] private int rendererContextIndex = 1;

  public GalaxyModuleHull() { }

  /// <summary>
  /// Replaces any existing icon. Setting transform.parent keeps the world pose, so the prefab's
  /// local position, rotation and scale are copied back afterwards.
  /// </summary>
  public void SetScanViewIcon(GameObject scanViewIconPrefab) {
    if (scanViewIcon != null) {
      DestroyImmediate(scanViewIcon);
      scanViewIcon = null;
    }
    if (scanViewIconPrefab != null) {
      scanViewIcon = Instantiate(scanViewIconPrefab);
      scanViewIcon.transform.parent = transform;
      scanViewIcon.transform.localPosition = scanViewIconPrefab.transform.localPosition;
      scanViewIcon.transform.localRotation = scanViewIconPrefab.transform.localRotation;
      scanViewIcon.transform.localScale = scanViewIconPrefab.transform.localScale;
      isPlayerEmpireIsSettedOnScanViewIcon = false;
      scanViewIcon.SetActive(true);
    }
  }

  /// <summary>
  /// Hiding runs an empty target pass: every Dps drops to 0, and links whose displayed dps is
  /// already below 0.1 are released. Links still fading out stay registered.
  /// </summary>
  public void SetScanViewVisibility(bool visibility) {
    if (!visibility) {
      StartTargetPass();
      EndTargetPass();
    }

    if (scanViewIcon != null) {
      PolyLineRenderer[] polyLineRenderers = scanViewIcon.GetComponentsInChildren<PolyLineRenderer>(true);
      for (int index = 0, length = polyLineRenderers != null ? polyLineRenderers.Length : 0; index < length; index++) {
        polyLineRenderers[index].enabled = visibility;
      }
    }
  }

  /// <summary>
  /// Marks every live link as having no damage. Links that AddTarget does not refresh before
  /// EndTargetPass start fading out.
  /// </summary>
  public void StartTargetPass() {
    for (int index = 0; index < currentTargetPassCount; index++) {
      targets[index].Dps = 0;
    }
  }

  /// <summary>
  /// Ignored unless the target hull is Idle. For an existing link only Dps is refreshed
  /// (TotalDamage is left as is), and the link is re-registered if it had been released. Otherwise
  /// a spare slot is filled, and registration uses the renderer set by Load_ScanView.
  /// </summary>
  public void AddTarget(GalaxyModuleHull dstDamage, float dps, float totalDamage) {
    if (dstDamage.arrivedStatusState != HullArrivedStateEnum.Idle) {
      return;
    }
    bool existingSlotFound = false;

    for (int index = 0; index < currentTargetPassCount; index++) {
      TargetInfos targetInfo = targets[index];
      if (targetInfo.TargetHull == dstDamage) {
        targetInfo.Dps = dps;
        if (targetInfo.InternalScanViewIndex == -1) {
          targetInfo.InternalScanViewIndex = scanViewRenderer.RegisterShipTargeting(targetInfo);
        }
        existingSlotFound = true;
        break;
      }
    }

    if (!existingSlotFound) {
      // With the base capacity of 4, the fifth simultaneous target grows the array to 8.
      if (currentTargetPassCount >= targets.Length) {
        GrowTargetInfos(targets.Length*2);
      }

      TargetInfos targetInfo = targets[currentTargetPassCount];
      targetInfo.OwnerHull = this;
      targetInfo.TargetHull = dstDamage;
      targetInfo.Dps = dps;
      targetInfo.TotalDamage = totalDamage;
      if (targetInfo.InternalScanViewIndex == -1) {
        targetInfo.InternalScanViewIndex = scanViewRenderer.RegisterShipTargeting(targetInfo);
      }
      currentTargetPassCount++;
    }
  }

  /// <summary>
  /// Removes links that got no damage this pass and whose displayed dps has decayed below 0.1, so a
  /// lost target's beam fades before it disappears. A removed entry is swapped with the last live
  /// one, keeping live entries contiguous.
  /// </summary>
  public void EndTargetPass() {
    for (int index = 0; index < currentTargetPassCount; index++) {
      TargetInfos targetInfo = targets[index];

      if (targetInfo.Dps == 0 && targetInfo.DisplayedDps < 0.1f) {
        if (targetInfo.InternalScanViewIndex >= 0) {
          scanViewRenderer.UnregisterShipTargeting(ref targetInfo.InternalScanViewIndex);
          targetInfo.InternalScanViewIndex = -1;
        }
        targetInfo.TargetHull = null;
        targetInfo.DisplayedDps = 0;

        // Move the empty target to the end of the array
        if (index + 1 < currentTargetPassCount) {
          targets[index] = targets[currentTargetPassCount - 1];
          targets[currentTargetPassCount - 1] = targetInfo;
        }

        // Re-examines the entry swapped into this slot. For example, with count 3 and slot 0 dead,
        // slot 0 receives old slot 2, the count drops to 2, and slot 0 is checked again.
        index--;
        currentTargetPassCount--;
      }
    }
  }

  /// <summary>
  /// The facing comes from the animator's transform when there is one and is projected onto the XZ
  /// plane. Health is always reported as 1.
  /// </summary>
  public void UpdateGPUData(ref ScanViewBattleRenderer.GPUHullData hullData, int playerEmpireIndex) {
    hullData.WorldPosition = transform.position;

    Vector3 forward = transform.forward;
    if (hullAnimator != null) {
      forward = hullAnimator.transform.forward;
    }

    hullData.Forward = new Vector2(forward.x, forward.z);

    hullData.Size = (int) hullSize;
    hullData.IsVisible = arrivedStatusState != HullArrivedStateEnum.NotThere && !hideScanViewHullData;

    bool isPlayerEmpire = empireIndex == playerEmpireIndex;
    hullData.IsPlayerEmpire = isPlayerEmpire;

    hullData.HasShield = (shield != null) ? shield.ShieldPowered : false;
    hullData.Health = 1f;
    // Recolours the icon polylines once per change: white for the player's empire, black
    // otherwise.
    if (!isPlayerEmpireIsSettedOnScanViewIcon && scanViewIcon) {
      Color color = isPlayerEmpire ? Color.white : Color.black;
      PolyLineRenderer[] polyLineRenderers = scanViewIcon.GetComponentsInChildren<PolyLineRenderer>(true);
      for (int index = 0, length = polyLineRenderers != null ? polyLineRenderers.Length : 0; index < length; index++) {
        polyLineRenderers[index].PolylineRenderer.Color = color;
      }
      isPlayerEmpireIsSettedOnScanViewIcon = true;
    }
  }

  /// <summary>
  /// Finds the shield and allocates the 4 base target slots, then registers the hull and keeps the
  /// returned index.
  /// </summary>
  private void Load_ScanView(ScanViewBattleRenderer scanViewRenderer) {
    FindShipModules();

    // We prepare a dynamic arrays of TargetInfos unto an animated ship.
    GrowTargetInfos(BaseTargetCount);

    this.scanViewRenderer = scanViewRenderer;
    scanViewInternalIndex = this.scanViewRenderer.RegisterHull(this);
  }

  /// <summary>
  /// Unregisters the hull and every registered link, then drops the target array so the next load
  /// starts again from 4 slots.
  /// </summary>
  private void Unload_ScanView() {
    if (scanViewRenderer != null) {
      scanViewRenderer.UnregisterHull(ref scanViewInternalIndex);

      for (int index = 0; index < targets.Length; index++) {
        if (targets[index].InternalScanViewIndex >= 0) {
          targets[index].TargetHull = null;
          scanViewRenderer.UnregisterShipTargeting(ref targets[index].InternalScanViewIndex);
        }
      }
      scanViewRenderer = null;
    }

    // We free the dynamics arrays of the targetsInfos
    targets = null;
    currentTargetPassCount = 0;
  }

  /// <summary>
  /// The shield is searched among the children of the nearest parent Animator, so it can sit
  /// anywhere in the ship hierarchy.
  /// </summary>
  private void FindShipModules() {
    Animator animator = GetComponentInParent<Animator>();
    if (animator != null) {
      Transform animatorTransformParent = GetComponentInParent<Animator>().transform;
      if (animatorTransformParent != null) {
        shield = animatorTransformParent.GetComponentInChildren<GalaxyModuleShield>();
      } else {
        Diagnostics.LogError("GalaxyModuleHull {0} has no animator in parent. Ship's prefab might be incorrect", name);
      }
    }
  }

  /// <summary>
  /// Keeps the existing TargetInfos objects, which preserves their registration indices, and fills
  /// only the new slots with unregistered entries. From null, oldSize is 0 and all newSize slots
  /// are created.
  /// </summary>
  private void GrowTargetInfos(int newSize) {
    int oldSize = targets != null ? targets.Length : 0;
    TargetInfos[] newTargetInfoArray = new TargetInfos[newSize];
    for (int index = 0; index < oldSize; index++) {
      newTargetInfoArray[index] = targets[index];
    }
    targets = newTargetInfoArray;
    for (int index = oldSize; index < newSize; index++) {
      targets[index] = new TargetInfos {OwnerHull = this, TargetHull = null, InternalScanViewIndex = -1};
    }
  }

  public double DisappearanceDelayAfterDestruction {
    get { return disappearanceDelayAfterDestruction; }
  }

  public float ArriveInTime {
    get { return this.arriveInTime; }
  }

  public float LeaveInTime {
    get { return this.leaveInTime; }
  }

  /// <summary>
  /// Reloads the logo material and forces an icon recolour only when name, colour or empire
  /// actually change.
  /// </summary>
  public void SetMainLogoInformation(string mainLogoName, Color mainLogoColor, int empireIndex) {
    // Only apply when a change as occured
    if (this.mainLogoName != mainLogoName || this.mainLogoColor != mainLogoColor || this.empireIndex != empireIndex) {
      this.mainLogoName = mainLogoName;
      this.mainLogoColor = mainLogoColor;
      this.empireIndex = empireIndex;
      UpdateLogoParticleShooters();

      // Force update
      isPlayerEmpireIsSettedOnScanViewIcon = false;
    }
  }

  /// <summary>
  /// Stores an absolute date; UpdateDeploymentStatus starts deploying once the FX clock reaches it.
  /// </summary>
  public void DeployIn(float time) {
    this.statusDefined = true;
    this.deployInTime = CurrentTime() + time;
  }

  /// <summary>
  /// Returns 0 until the FX time parameter has been found by Load.
  /// </summary>
  public float CurrentTime() {
    return hxFxSystemTimeParameter != null ? ((float) this.hxFxSystemTimeParameter.CurrentTime) : 0f;
  }

  /// <summary>
  /// Sets dates relative to now, then steps both machines at once. When arrived, arriveInTime = now
  /// - 1 makes Loaded go to Arriving, and the hull becomes Idle only after arrivingTime - 1 more
  /// seconds (1 s with the default of 2). When not arrived, leaveInTime = now - 1 sends Loaded,
  /// Arriving, Idle and Leaving on to NotThere in the same call.
  /// </summary>
  protected override void ForceArrivedStatusNow(bool arrived) {
    base.ForceArrivedStatusNow(arrived);
    float currentTime = CurrentTime();

    if (arrived == true) {
      arriveInTime = currentTime - 1;
      leavingInTime = float.MaxValue;
      leaveInTime = float.MaxValue;
    } else {
      arriveInTime = currentTime - 2;
      leavingInTime = currentTime - 1;
      leaveInTime = currentTime - 1;
    }

    statusDefined = true;
    this.AllStepsArrivedStatus(currentTime);
    this.AllStepsDeploymentStatus(currentTime);
  }

  /// <summary>
  /// Hashes the animator parameters and starts the animator in warp and move with no pending
  /// deployment trigger. It then resolves the collider and renderers before the particle shooters,
  /// because InitParticleShooters searches from hullAnimator.
  /// </summary>
  protected override void Load() {
    if (animatorPropertyNameDeployment.Length > 0) {
      this.animatorPropertyNameDeploymentId = Animator.StringToHash(this.animatorPropertyNameDeployment);
    }
    if (animatorPropertyNameWarp.Length > 0) {
      this.animatorPropertyNameWarpId = Animator.StringToHash(this.animatorPropertyNameWarp);
    }
    if (animatorPropertyNameMove.Length > 0) {
      this.animatorPropertyNameMoveId = Animator.StringToHash(this.animatorPropertyNameMove);
    }

    hullAnimator = base.GetComponentInParent<Animator>();
    if (hullAnimator != null) {
      hullAnimator.ResetTrigger(animatorPropertyNameDeploymentId);
      hullAnimator.SetBool(animatorPropertyNameWarpId, true);
      hullAnimator.SetBool(animatorPropertyNameMoveId, true);
    }

    if (mainColliderObjectName != string.Empty && hullAnimator) {
      Transform t = hullAnimator.transform.Find(mainColliderObjectName);
      if (t == null) {
        Diagnostics.LogWarning("In [{0}] Unable to find sub game object [{1}] ", hullAnimator.gameObject.name,
                               mainColliderObjectName);
      }
      baseBoneCollider = t != null ? t.GetComponent<HxFxCollider>() : null;
      if (t != null && baseBoneCollider == null) {
        Diagnostics.LogWarning("In [{0}], the sub game object [{1}] should have a [{2}] component.",
                               hullAnimator.gameObject.name, mainColliderObjectName, typeof(HxFxCollider));
      }
    }
    if (searchHullRendererInChildrenToo) {
      hullRenderers = this.GetComponentsInChildren<Renderer>(true);
      if (hullRenderers.Length == 0) {
        hullRenderers = null;
      }
    } else {
      hullRenderer = base.GetComponent<Renderer>();
    }

    InitParticleShooters();

    // Without any hull renderer, the arrival machine stays in Entry.
    if (hullRenderer != null || hullRenderers != null) {
      arrivedStatusState = HullArrivedStateEnum.Loaded;
    }

    // When the services are not ready yet, a coroutine retries every frame until loading completes
    // or is cancelled.
    if (!TryToGetServiceThenLoad()) {
      this.StartCoroutine(WaitForRendererService());
    }
    // Forced, so the hull and logo shooters get an explicit state even if it matches the default
    // flag. Loaded and Entry both turn colliders and shooters off and use layer 0.
    ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState, true);
    base.Load();
  }

  /// <summary>
  /// Gives another chance to finish loading whenever the base class retries a pending load.
  /// </summary>
  protected override void AttemptToLoadWhileLoadCalledButNotYetLoaded() {
    base.AttemptToLoadWhileLoadCalledButNotYetLoaded();
    TryToGetServiceThenLoad();
  }

  /// <summary>
  /// Returns the fields to their pre-Load values and releases the scan-view registrations. The
  /// static shader ids stay cached.
  /// </summary>
  protected override void Unload() {
    base.Unload();

    animatorPropertyNameDeploymentId = -1;
    animatorPropertyNameWarpId = -1;
    animatorPropertyNameMoveId = -1;
    hullAnimator = null;
    hullRenderer = null;
    hullRenderers = null;
    arriveInTime = float.MaxValue;
    leavingInTime = float.MaxValue;
    leaveInTime = float.MaxValue;
    deployInTime = float.MaxValue;
    deactivateInTime = float.MaxValue;
    arrivedStatusState = HullArrivedStateEnum.Entry;
    deployementStatusState = HullDeployedStateEnum.Entry;
    statusDefined = false;
    deploymentStartAnimationDate = 0f;
    hullParticleShooters.Clear();
    allButDestructionParticleShooters.Clear();
    hxFxSystemTimeParameter = null;
    particleShooterAreEnabled = true;
    baseBoneCollider = null;
    rendererMaterialPropertyBlock = null;
    mainLogoColor = Color.white;
    mainLogoName = string.Empty;

    // Free ScanView Internals
    Unload_ScanView();
  }

  /// <summary>
  /// Arrival starts `time` seconds from now. Any pending leave is cancelled, which also lets a
  /// Leaving hull return to Arriving.
  /// </summary>
  protected override void OnArriveIn(float time) {
    base.OnArriveIn(time);
    statusDefined = true;
    arriveInTime = CurrentTime() + time;
    leaveInTime = float.MaxValue;
    leavingInTime = float.MaxValue;
  }

  /// <summary>
  /// For example, at now 10 with time 3, arrive becomes 9, leaving 10 and leave 13. An Idle hull
  /// turns Leaving at once and reaches NotThere at 13.
  /// </summary>
  protected override void OnLeaveIn(float time) {
    base.OnLeaveIn(time);
    statusDefined = true;
    float currentTime = CurrentTime();
    arriveInTime = currentTime - 1;
    leavingInTime = currentTime;
    leaveInTime = currentTime + time;
  }

  /// <summary>
  /// Idle becomes Deactivated at deactivateInTime. The shader receives the time of this call, not
  /// the deactivation date.
  /// </summary>
  protected override void OnDeactivateIn(float time) {
    float currentTime = CurrentTime();
    deactivateInTime = currentTime + time;

    MaterialPropertyBlock materialPropertyBlock = GetOrCreateMaterialPropertyBlock();
    if (deactivateTimePropertyNameId == -1) {
      deactivateTimePropertyNameId = Shader.PropertyToID(DeactivateTimePropertyName);
    }
    materialPropertyBlock.SetFloat(deactivateTimePropertyNameId, currentTime);
    ApplyMaterialPropertyBlockToRenderers();
  }

  /// <summary>
  /// Performs at most one transition per call; AllStepsDeploymentStatus loops it. Deployed drops
  /// back to Undeploying when deployInTime has been moved into the future, and NotDeployed starts
  /// deploying once the clock reaches deployInTime.
  /// </summary>
  protected void UpdateDeploymentStatus(float currentTime) {
    switch (deployementStatusState) {
      case HullDeployedStateEnum.Entry:
        this.deployementStatusState = HullDeployedStateEnum.NotDeployed;
        break;
      case HullDeployedStateEnum.Deploying:
        if (currentTime >= deploymentStartAnimationDate + deploymentTime) {
          deploymentStartAnimationDate = 0f;
          this.deployementStatusState = HullDeployedStateEnum.Deployed;
        }
        break;
      case HullDeployedStateEnum.Deployed:
        if (currentTime < deployInTime) {
          this.deploymentStartAnimationDate = currentTime;
          hullAnimator.SetBool(animatorPropertyNameWarpId, true);
          hullAnimator.ResetTrigger(animatorPropertyNameDeploymentId);
          this.deployementStatusState = HullDeployedStateEnum.Undeploying;
        }
        break;
      case HullDeployedStateEnum.Undeploying:
        if (currentTime >= deploymentStartAnimationDate + deploymentTime) {
          this.deploymentStartAnimationDate = 0f;
          this.deployementStatusState = HullDeployedStateEnum.NotDeployed;
        }
        break;
      case HullDeployedStateEnum.NotDeployed:
        if (currentTime >= deployInTime) {
          if (this.animatorPropertyShipDesign != string.Empty) {
            // The design flag is set before the deployment trigger fires, so the animator sees it
            // when the deploy transition starts.
            hullAnimator.SetBool(animatorPropertyShipDesign, (StatusModifier & GalaxyModuleStatusModifier.ShipDesign) != 0);
          }
          this.deploymentStartAnimationDate = currentTime;
          hullAnimator.SetBool(animatorPropertyNameWarpId, false);
          hullAnimator.SetTrigger(animatorPropertyNameDeploymentId);
          this.deployementStatusState = HullDeployedStateEnum.Deploying;
        }
        break;
    }
  }

  /// <summary>
  /// Performs at most one transition per call; AllStepsArrivedStatus repeats it until the state
  /// settles. Each change reapplies layers, colliders, shooters and scan-view visibility.
  /// </summary>
  protected void UpdateArrivedStatus(float currentTime) {
    switch (arrivedStatusState) {
      case HullArrivedStateEnum.Entry:
        if (hullRenderer != null || hullRenderers != null) {
          this.arrivedStatusState = HullArrivedStateEnum.Loaded;
        }
        break;
      case HullArrivedStateEnum.Loaded:
        if (statusDefined) {
          // Loaded can skip Arriving. For example, with arriveInTime 5 and arrivingTime 2, a first
          // check at 6 gives Arriving, while a first check at 7.5 goes straight to Idle.
          if (currentTime >= arriveInTime + arrivingTime && currentTime < leaveInTime) {
            this.arrivedStatusState = HullArrivedStateEnum.Idle;
            ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
          } else if (currentTime >= arriveInTime && currentTime < leaveInTime) {
            this.arrivedStatusState = HullArrivedStateEnum.Arriving;
            ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
          } else {
            this.arrivedStatusState = HullArrivedStateEnum.NotThere;
            ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
          }
        } else {
          return;
        }
        break;
      case HullArrivedStateEnum.NotThere:
        if (currentTime >= arriveInTime + arrivingTime && currentTime < leaveInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.Idle;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        } else if (currentTime >= arriveInTime && currentTime < leaveInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.Arriving;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        }
        break;
      case HullArrivedStateEnum.Arriving:
        // Arriving uses leavingInTime, so a leave that starts mid-arrival moves the hull to
        // Leaving.
        if (currentTime >= arriveInTime + arrivingTime && currentTime < leavingInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.Idle;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        } else if (currentTime >= leavingInTime && currentTime < leaveInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.Leaving;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        } else if (currentTime > leaveInTime) {
          HideAllButDestructionParticleShooter();
          this.arrivedStatusState = HullArrivedStateEnum.NotThere;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        }
        break;
      case HullArrivedStateEnum.Idle:
        if (currentTime >= leavingInTime || currentTime >= leaveInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.Leaving;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        } else if (currentTime >= deactivateInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.Deactivated;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        }
        break;
      case HullArrivedStateEnum.Leaving:
        // Stays Leaving while inside the leave window.
        if (currentTime >= leavingInTime && currentTime < leaveInTime) {
          return;
        }
        if (currentTime >= leaveInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.NotThere;
          HideAllButDestructionParticleShooter();
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        } else if (currentTime >= arriveInTime && currentTime < leavingInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.Arriving;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        }
        break;
      case HullArrivedStateEnum.Deactivated:
        if (currentTime >= leavingInTime || currentTime >= leaveInTime) {
          this.arrivedStatusState = HullArrivedStateEnum.Leaving;
          ApplyVisibilityAndHiddenStatusAccordingToState(arrivedStatusState);
        }
        break;
    }
  }

  /// <summary>
  /// Does nothing until both services have been found. The shader time is pushed before the
  /// machines step, so the renderers receive it before the step's state changes.
  /// </summary>
  protected virtual void Update() {
    if (Loaded) {
      float currentTime = CurrentTime();

      MaterialPropertyBlock materialPropertyBlock = GetOrCreateMaterialPropertyBlock();
      if (currentTimePropertyNameId == -1) {
        currentTimePropertyNameId = Shader.PropertyToID(CurrentTimePropertyName);
      }
      materialPropertyBlock.SetFloat(currentTimePropertyNameId, currentTime);
      ApplyMaterialPropertyBlockToRenderers();

      this.AllStepsArrivedStatus(currentTime);
      this.AllStepsDeploymentStatus(currentTime);
    }
  }

  /// <summary>
  /// Priority order: a hull tag wins over a logo tag, and untagged or other-tagged shooters become
  /// all-but-destruction unless they carry a destruction or weapon tag. Inactive children are
  /// included in the search.
  /// </summary>
  private void InitParticleShooters() {
    // The list can be recycled
    if (hullParticleShooters == null) {
      hullParticleShooters = new List<HxFxParticleShooter>();
    } else {
      hullParticleShooters.Clear();
    }
    if (logoParticleShooters == null) {
      logoParticleShooters = new List<HxFxParticleShooter>();
    } else {
      logoParticleShooters.Clear();
    }
    if (allButDestructionParticleShooters == null) {
      allButDestructionParticleShooters = new List<HxFxParticleShooter>();
    } else {
      allButDestructionParticleShooters.Clear();
    }
    Transform shipTransform = hullAnimator != null ? hullAnimator.transform : transform;
    HxFxParticleShooter[] hxFxParticleShooters = shipTransform.GetComponentsInChildren<HxFxParticleShooter>(true);
    if (hxFxParticleShooters != null) {
      string tagHull = HxFxParticleShooter.PredefinedTagName.Hull.ToString();
      string tagMainlogo = HxFxParticleShooter.PredefinedTagName.MainLogo.ToString();
      string tagDestruction = HxFxParticleShooter.PredefinedTagName.Destruction.ToString();
      string tagWeapon = HxFxParticleShooter.PredefinedTagName.Weapon.ToString();

      for (int index = 0; index < hxFxParticleShooters.Length; ++index) {
        if (hxFxParticleShooters[index].ContainsTag(tagHull)) {
          hullParticleShooters.Add(hxFxParticleShooters[index]);
        } else if (hxFxParticleShooters[index].ContainsTag(tagMainlogo)) {
          logoParticleShooters.Add(hxFxParticleShooters[index]);
        }
        else {
          if (!hxFxParticleShooters[index].ContainsTag(tagDestruction) && !hxFxParticleShooters[index].ContainsTag(tagWeapon)) {
            allButDestructionParticleShooters.Add(hxFxParticleShooters[index]);
          }
        }
      }
    }
    UpdateLogoParticleShooters();
  }

  /// <summary>
  /// With an empty name, or a resource that fails to load, the logo shooters get a null material
  /// but still receive the colour.
  /// </summary>
  private void UpdateLogoParticleShooters() {
    HxFxEvolverMaterial hxFxEvolverMaterial = null;
    if (mainLogoName != string.Empty) {
      string path = string.Format(MainLogoPathFormat, mainLogoName);
      hxFxEvolverMaterial = Resources.Load(path) as HxFxEvolverMaterial;
      if (hxFxEvolverMaterial == null) {
        Diagnostics.LogWarning("Unable to find material [{0}] for logo visual", path);
      }
    }

    for (int index = 0, length = logoParticleShooters != null ? logoParticleShooters.Count : 0; index < length; index++) {
      logoParticleShooters[index].ProjectileMaterial = hxFxEvolverMaterial;
      logoParticleShooters[index].ColorMultiplier = mainLogoColor;
    }
  }

  /// <summary>
  /// Loops until a step leaves the state unchanged, capped at 20 steps. If the cap is hit, it logs
  /// and runs two extra steps.
  /// </summary>
  private void AllStepsArrivedStatus(float currentTime) {
    HullArrivedStateEnum previousArrivedState = arrivedStatusState;
    int stepCountLimit = 20;
    int stepCount = 0;
    do {
      previousArrivedState = arrivedStatusState;
      UpdateArrivedStatus(currentTime);
      ++stepCount;
    } while (previousArrivedState != arrivedStatusState && stepCount < stepCountLimit);
    if (stepCount >= stepCountLimit) {
      Diagnostics.LogError(
        "[{0}] In {1}, there is something wrong happening in the state machine, {2} transition has been done. CurrentState = {3}",
        GetType(), name, stepCount, previousArrivedState);

      UpdateArrivedStatus(currentTime);
      UpdateArrivedStatus(currentTime);
    }
  }

  /// <summary>
  /// Same settling loop for deployment, capped at 20 steps, with no extra steps after the log.
  /// </summary>
  private void AllStepsDeploymentStatus(float currentTime) {
    HullDeployedStateEnum previousDeploymentState = deployementStatusState;
    int stepCountLimit = 20;
    int stepCount = 0;
    do {
      previousDeploymentState = deployementStatusState;
      UpdateDeploymentStatus(currentTime);
      ++stepCount;
    } while (previousDeploymentState != deployementStatusState && stepCount < stepCountLimit);
    if (stepCount >= stepCountLimit) {
      Diagnostics.LogError("[Turret] In {0}, there is something wrong happening in the state machine, {1} transition has been done", name, stepCount);
    }
  }

  /// <summary>
  /// Both loaders must succeed. Because of &amp;&amp;, the scan-view loader is not tried when the
  /// FX loader fails. The out arguments replace the values fetched just above.
  /// </summary>
  private bool TryToGetServiceThenLoad() {
    IHxFxSystem fxSystem = Services.GetService<IHxFxSystem>(rendererContextIndex);
    ScanViewBattleRenderer scanViewRenderer = Services.GetService<ScanViewBattleRenderer>(rendererContextIndex);
    bool success = hxFxSystemLoader.TryGetService(out fxSystem, rendererContextIndex, gameObject)
      && scanViewRendererLoader.TryGetService(out scanViewRenderer, rendererContextIndex, gameObject);
    if (success) {
      Load(fxSystem, scanViewRenderer);
      return true;
    }
    return false;
  }

  /// <summary>
  /// The locals are never assigned, so the loop ends only when Loaded becomes true or LoadCalled
  /// becomes false. A successful attempt sets Loaded and exits without yielding.
  /// </summary>
  private IEnumerator WaitForRendererService() {
    IHxFxSystem fxSystem = null;
    ScanViewBattleRenderer scanViewRenderer = null;
    while ((fxSystem == null || scanViewRenderer == null) && (!Loaded && LoadCalled)) {
      if (!TryToGetServiceThenLoad()) {
        yield return null;
      }
    }
  }

  /// <summary>
  /// Loaded is set only after the scan-view registration, so Update never runs before the target
  /// slots exist.
  /// </summary>
  private void Load(IHxFxSystem fxSystem, ScanViewBattleRenderer scanViewRenderer) {
    hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
    if (hxFxSystemTimeParameter == null) {
      Diagnostics.LogError("In {0}, Unable to find component {1} in fxSystem {2}", name, typeof(HxFxSystemAbstractTimeParameter).ToString(), fxSystem.FxSystemName);
    }

    Load_ScanView(scanViewRenderer);
    Loaded = true;
  }

  private MaterialPropertyBlock GetOrCreateMaterialPropertyBlock() {
    if (rendererMaterialPropertyBlock == null) {
      rendererMaterialPropertyBlock = new MaterialPropertyBlock();
    }
    return rendererMaterialPropertyBlock;
  }

  /// <summary>
  /// The same block goes to every hull renderer, so they all share time, deactivate time and
  /// collider index.
  /// </summary>
  private void ApplyMaterialPropertyBlockToRenderers() {
    if (hullRenderer != null) {
      hullRenderer.SetPropertyBlock(rendererMaterialPropertyBlock);
    }

    if (hullRenderers != null) {
      for (int index = 0; index < hullRenderers.Length; index++) {
        hullRenderers[index].SetPropertyBlock(rendererMaterialPropertyBlock);
      }
    }
  }

  /// <summary>
  /// All four present states put the renderers on the encounter layer and keep the scan-view icon
  /// visible. Colliders and hull or logo shooters are only on for Arriving, Idle and Leaving, so a
  /// Deactivated hull stays on the layer but no longer collides or emits.
  /// </summary>
  private void ApplyVisibilityAndHiddenStatusAccordingToState(HullArrivedStateEnum state, bool forceState = false) {
    bool inEncounterState = state == HullArrivedStateEnum.Arriving || state == HullArrivedStateEnum.Idle
      || state == HullArrivedStateEnum.Leaving || state == HullArrivedStateEnum.Deactivated;

    // Set the material property to control the collider
    if (hullRenderer != null || hullRenderers != null) {

      if (hullRenderer != null) {
        hullRenderer.gameObject.layer = inEncounterState ? GalaxyEncounter.EncounterLayerIndex : 0;
      }

      if (hullRenderers != null) {
        for (int index = 0; index < hullRenderers.Length; index++) {
          hullRenderers[index].gameObject.layer = inEncounterState ? GalaxyEncounter.EncounterLayerIndex : 0;
        }
      }

      if (baseBoneCollider != null) {
        if (colliderIndexMaterialPropertyNameId == -1) {
          colliderIndexMaterialPropertyNameId = Shader.PropertyToID(ColliderIndexMaterialPropertyName);
        }
        MaterialPropertyBlock materialPropertyBlock = GetOrCreateMaterialPropertyBlock();
        // The collider is loaded here before its ParameterIndex is read. If it is not loaded yet,
        // the previous index stays in the block.
        baseBoneCollider.Load();
        if (baseBoneCollider.Loaded) {
          materialPropertyBlock.SetFloat(colliderIndexMaterialPropertyNameId, baseBoneCollider.ParameterIndex);
          ApplyMaterialPropertyBlockToRenderers();
        }
      }
    }


    bool colliderEnabled = state == HullArrivedStateEnum.Arriving || state == HullArrivedStateEnum.Idle
      || state == HullArrivedStateEnum.Leaving;
    if (hullAnimator != null) {
      HxFxCollider[] hxFxColliders = hullAnimator.gameObject.transform.GetComponentsInChildren<HxFxCollider>(true);

      for (int index = 0; index < hxFxColliders.Length; index++) {
        if (colliderEnabled) {
          hxFxColliders[index].RemoveFlags(HxFxCollider.Flags.Disabled);
        }
        else {
          hxFxColliders[index].AddFlags(HxFxCollider.Flags.Disabled);
        }
      }
    }

    // Disable/Enable particle shooters
    if (particleShooterAreEnabled != colliderEnabled || forceState) {
      particleShooterAreEnabled = colliderEnabled;
      for (int index = 0; index < hullParticleShooters.Count; index++) {
        hullParticleShooters[index].enabled = colliderEnabled;
      }

      for (int index = 0; index < logoParticleShooters.Count; index++) {
        logoParticleShooters[index].enabled = colliderEnabled;
      }
    }

    bool scanViewState = state == HullArrivedStateEnum.Arriving || state == HullArrivedStateEnum.Idle
      || state == HullArrivedStateEnum.Leaving || state == HullArrivedStateEnum.Deactivated;
    this.SetScanViewVisibility(scanViewState);
  }

  /// <summary>
  /// Only disables these shooters. Nothing in this class enables them again.
  /// </summary>
  private void HideAllButDestructionParticleShooter() {
    for (int index = 0; index < allButDestructionParticleShooters.Count; index++) {
      allButDestructionParticleShooters[index].enabled = false;
    }
  }
}
