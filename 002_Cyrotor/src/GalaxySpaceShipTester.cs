/*
 * Drives a spawned copy of a ship prefab for testing. Once loaded, each frame compares inspector
 * fields with the values last applied and pushes any change to the spawned modules: arrival,
 * deployment, shields, livery and scan-view icon. Loading always ends in Load. Start calls it at
 * once when the renderer service for rendererContextIndex exists; otherwise a coroutine polls for
 * the service first. Update only draws selection feedback until Load has stored the time
 * parameter. After SetDestination, UpdateThrust steers an ancestor object (the main holder) with a
 * PD controller and midpoint integration, feeding every thruster. Replacing ShipPrefab destroys
 * the children, clears state and reruns Load's initialisation sequence.
 */
using Cyrotor.Unity.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;

/// <summary>
/// Most inspector fields below pair with a "used" or "EventCalled" field holding the value last
/// applied; the Update methods reapply only when the two differ.
/// </summary>
public class GalaxySpaceShipTester : HxFxBehaviour
{
  // Members

  [SerializeField]
  [HideInInspector]
  private float totalDestructionTime = 1f;

  /// <summary>
  /// Desired arrival state; UpdateArrivedStatus reacts when it differs from arrivedEventCalled.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private bool arrived = true;
  [SerializeField]
  [HideInInspector]
  private bool showSections;

  /// <summary>
  /// True while the section-by-section destruction runs; LaunchDestruction sets it and
  /// UpdateDestructionStatus clears it once only the hull is left.
  /// </summary>
  private bool playDestruction;
  
  /// <summary>
  /// totalDestructionTime divided by the section count, with a floor of one; e.g. 1 s over 4
  /// sections gives 0.25 s.
  /// </summary>
  private float delayBetweenSectionsDestruction;
  
  private IGalaxyModuleSection[] moduleSections;
  
  /// <summary>
  /// First section whose SectionName equals hullSectionVisualName; the per-step loop skips it, so
  /// it is destroyed last.
  /// </summary>
  private IGalaxyModuleSection hullSection;
  
  private static string hullSectionVisualName = "Hull";
  
  /// <summary>
  /// Counts down by frame time; a section goes each time it reaches zero or below.
  /// </summary>
  private float remainingDurationBeforeNextSectionDestruction;

  [SerializeField]
  [HideInInspector]
  private bool showFTLValues;
  /// <summary>
  /// Local offset the ship content starts from on arrival, eased back to zero over ftlDuration
  /// seconds after the hull's ArriveInTime.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private Vector3 ftlOffset = new Vector3(0f, 0f, -150f);
  [SerializeField]
  [HideInInspector]
  private float ftlDuration = 0.25f;
  
  /// <summary>
  /// Arrival state last pushed to the modules.
  /// </summary>
  private bool arrivedEventCalled;

  [SerializeField]
  private string mainLogoName = string.Empty;
  [SerializeField]
  private Color mainLogoColor = Color.white;
  [SerializeField]
  private bool isPlayerEmpire = true;
  
  /// <summary>
  /// The three used livery values are compared by UpdateLiveryStatus against the inspector ones.
  /// </summary>
  private bool usedIsPlayerEmpire;
  
  private string usedMainLogoName = string.Empty;
  
  private Color usedMainLogoColor = Color.white;
  [SerializeField]
  private GameObject scanViewPrefab;
  /// <summary>
  /// Prefab last given to the hulls as scan-view icon, compared by reference.
  /// </summary>
  private GameObject scanViewPrefabUsed;

  [SerializeField]
  private HxFxShieldData shieldData;
  /// <summary>
  /// Compared by reference, so only assigning another asset triggers SetShieldData.
  /// </summary>
  private HxFxShieldData usedShieldData;
  [SerializeField]
  private bool shieldPowered = true;
  private bool usedShieldPowered;
  [SerializeField]
  private bool autoBlink = true;
  /// <summary>
  /// Time.time after which the next automatic blink fires; starting at zero, the first frame with
  /// autoBlink on blinks.
  /// </summary>
  private float nextBlinkUnityTime;

  [SerializeField]
  [HideInInspector]
  private bool showThrusterValues;
  /// <summary>
  /// Constant deceleration per second, capped so on its own it cannot reverse the speed.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private float solidFrictionFactor = 0.1f;
  /// <summary>
  /// Deceleration per second proportional to speed.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private float fluidFrictionFactor = 0.1f;
  [SerializeField]
  [HideInInspector]
  private float maxPowerFactor = 1f;
  [SerializeField]
  [HideInInspector]
  private float proportionalFactor = 1f;
  /// <summary>
  /// Multiplies the speed component along an axis; being negative, it opposes the motion and acts
  /// as damping.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private float derivativeFactor = -0.1f;
  [SerializeField]
  [HideInInspector]
  private float maxRotationPowerFactor = 1f;
  /// <summary>
  /// Proportional and damping gains for the yaw controller, used like their linear counterparts
  /// above.
  /// </summary>
  [SerializeField]
  [HideInInspector]
  private float rotationalP = 1f;
  [SerializeField]
  [HideInInspector]
  private float rotationalD = -0.1f;
  
  /// <summary>
  /// Filled by InitGalaxyThrusters and given thrust data by UpdateThrust each frame.
  /// </summary>
  private List<IGalaxyModuleThruster> galaxyModuleThrusters = new List<IGalaxyModuleThruster>();
  
  /// <summary>
  /// Set only by SetDestination; nothing in this class resets it, so steering continues toward the
  /// latest destination.
  /// </summary>
  private bool hasDestination;
  
  private Vector3 destination;
  
  /// <summary>
  /// World direction the main holder's yaw is steered toward.
  /// </summary>
  private Vector3 destinationDirection;
  
  /// <summary>
  /// Current yaw rate in radians per second, kept between frames.
  /// </summary>
  private float rotationalSpeed;
  [SerializeField]
  private TurretTypeAndPrefab[] hatches;

  // SpaceShip Prefab
  [SerializeField]
  [HideInInspector]
  private GameObject shipPrefab;
  // Selection Feedback Prefabs
  [SerializeField]
  [HideInInspector]
  private GameObject selectionPrefab;

  [SerializeField]
  [HideInInspector]
  private GameObject highlightPrefab;
  // Target informations
  private GalaxyTarget target;

  /// <summary>
  /// Passed to every renderer-service lookup.
  /// </summary>
  [SerializeField]
  private int rendererContextIndex = 1;
  /// <summary>
  /// Set by Load; while null, Update returns after the selection drawing.
  /// </summary>
  private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;

  [SerializeField]
  [HideInInspector]
  private bool deployed = true;
  
  /// <summary>
  /// Deployment state last pushed to turrets, hulls and shields.
  /// </summary>
  private bool deployedEventCalled;

  /// <summary>
  /// Number of parents climbed from this object to find mainHolder, the object UpdateThrust moves
  /// and rotates; with 1 it is the direct parent.
  /// </summary>
  [SerializeField]
  private int mainHolderParentCount = 1;
  private GalaxySpaceShipTesterManager galaxySpaceShipTesterManager;
  
  private GameObject mainHolder;
  
  private GameObject shipContent;
  
  /// <summary>
  /// The four mesh references are taken from the feedback prefabs the first time they are needed.
  /// </summary>
  private MeshFilter selectionMeshFilter;
  
  private MeshRenderer selectionMeshRenderer;
  
  private MeshFilter highlightMeshFilter;
  
  private MeshRenderer highlightMeshRenderer;
  
  private bool highlighted;
  
  private bool selected;
  
  private ServiceLoader<IHxFxSystem> hxFxSystemLoader;
  
  private ServiceLoader<ScanViewBattleRenderer> scanViewRendererLoader;
  
  /// <summary>
  /// Set by OnDisable so the next OnEnable rebuilds the ship.
  /// </summary>
  private bool disableCalled;

  /// <summary>
  /// Delay given to each module by LaunchDeactivation.
  /// </summary>
  [SerializeField]
  private float deactivatingDuration = 2f;

  // Properties
  public float TotalDestructionTime
  {
    get
    {
      return totalDestructionTime;
    }
    set
    {
      // Zero, negative and unchanged values are ignored. The section count has a floor of one, so
      // an empty or cleared section list cannot make it divide by zero.
      if (value > 0f && totalDestructionTime != value)
      {
        totalDestructionTime = value;
        int sectionCount = Math.Max(1, (moduleSections != null) ? moduleSections.Length : 0);
        delayBetweenSectionsDestruction = totalDestructionTime / sectionCount;
      }
    }
  }

  // Methods
  private void InitDestructionStatus()
  {
    // Includes inactive children; if several sections carry the hull name, only the first is kept.
    moduleSections = transform.GetComponentsInChildren<IGalaxyModuleSection>(true);
    for (int i = 0; i < moduleSections.Length; i++)
    {
      if (moduleSections[i].SectionName == GalaxySpaceShipTester.hullSectionVisualName)
      {
        hullSection = moduleSections[i];
        break;
      }
    }
    int sectionCount = Math.Max(1, (moduleSections != null) ? moduleSections.Length : 0);
    delayBetweenSectionsDestruction = totalDestructionTime / sectionCount;
  }

  private void UpdateDestructionStatus()
  {
    if (playDestruction)
    {
      remainingDurationBeforeNextSectionDestruction -= Time.deltaTime;
      bool sectionDestroyed = false;
      if (remainingDurationBeforeNextSectionDestruction <= 0f)
      {
        // Destroys at most one section per step: the first in array order, other than the hull,
        // whose health is still above zero.
        for (int i = 0; i < moduleSections.Length; i++)
        {
          if (moduleSections[i] != hullSection && moduleSections[i].HealthProportion > 0f)
          {
            sectionDestroyed = true;
            moduleSections[i].HealthProportion = 0f;
            break;
          }
        }
        // The delay is added rather than assigned, so overshoot carries over; e.g. with a 0.25 s
        // delay and the countdown at -0.05, the next step comes 0.2 s later.
        remainingDurationBeforeNextSectionDestruction += delayBetweenSectionsDestruction;
        // No section was left to destroy, so the hull is zeroed and the ship leaves after the
        // first hull's disappearance delay, or at once if there is no hull.
        if (!sectionDestroyed)
        {
          if (hullSection != null)
          {
            hullSection.HealthProportion = 0f;
          }
          GalaxyModuleHull[] hulls = GetComponentsInChildren<GalaxyModuleHull>(true);
          float delay = 0f;
          if (hulls.Length > 0)
          {
            delay = (float)hulls[0].DisappearanceDelayAfterDestruction;
          }
          // Setting arrived before ApplyArrived makes it send LeaveIn and record the state, so
          // UpdateArrivedStatus does not replay it with a random delay.
          arrived = false;
          ApplyArrived(delay);
          playDestruction = false;
        }
      }
    }
  }

  private void LaunchDestruction()
  {
    if (!playDestruction)
    {
      // A zero countdown makes the first section go on the next update.
      remainingDurationBeforeNextSectionDestruction = 0f;
      playDestruction = true;
    }
  }

  /// <summary>
  /// Restores full health to every section and sets arrived; the next UpdateArrivedStatus sees the
  /// change and brings the modules back after a random delay.
  /// </summary>
  private void Repair()
  {
    if (moduleSections != null)
    {
      for (int i = 0; i < moduleSections.Length; i++)
      {
        moduleSections[i].HealthProportion = 1f;
      }
    }
    playDestruction = false;
    arrived = true;
  }

  private void ClearDestructionStatus()
  {
    // Until InitDestructionStatus runs again, TotalDestructionTime computes with a section count
    // of one.
    moduleSections = null;
    hullSection = null;
    playDestruction = false;
  }

  protected void InitArrivedStatus()
  {
    // Marking the current state as applied keeps UpdateArrivedStatus from replaying it on the
    // first frame.
    arrivedEventCalled = arrived;
    IGalaxyModule[] modules = GetComponentsInChildren<IGalaxyModule>();
    for (int i = 0; i < modules.Length; i++)
    {
      modules[i].SetInitialStatus(arrived, GalaxyModuleStatusModifier.None);
    }
  }

  protected void InitDeployedStatus()
  {
    deployedEventCalled = deployed;
    IGalaxyModuleTurret[] turrets = GetComponentsInChildren<IGalaxyModuleTurret>();
    for (int i = 0; i < turrets.Length; i++)
    {
      // Undeployed parts are given a large delay instead of zero, as ApplyDeployed also does for
      // the undeployed state.
      turrets[i].DeployIn((!deployed) ? 100000 : 0);
    }
    GalaxyModuleHull[] hulls = GetComponentsInChildren<GalaxyModuleHull>();
    for (int j = 0; j < hulls.Length; j++)
    {
      hulls[j].DeployIn((!deployed) ? 10000 : 0);
    }
    GalaxyModuleShield[] shields = GetComponentsInChildren<GalaxyModuleShield>();
    for (int k = 0; k < shields.Length; k++)
    {
      shields[k].DeployIn((!deployed) ? 10000 : 0);
    }
  }

  protected void UpdateArrivedStatus()
  {
    if (arrivedEventCalled != arrived)
    {
      // An inspector change is applied after a random delay of 1 to 3 seconds.
      float delay = UnityEngine.Random.Range(1f, 3f);
      ApplyArrived(delay);
    }
    // Only the first active hull drives the content offset.
    GalaxyModuleHull hull = GetComponentInChildren<GalaxyModuleHull>();
    if (hull != null)
    {
      // Within ftlDuration after ArriveInTime, the content slides from ftlOffset to zero; e.g. 0.1
      // s in with a duration of 0.25 gives a ratio of 0.6 and an offset of (0, 0, -90). Before
      // ArriveInTime the ratio is clamped to 1, which holds the full offset.
      if ((hull.CurrentTime() < hull.ArriveInTime + ftlDuration))
      {
        float remainingRatio = (hull.ArriveInTime + ftlDuration - hull.CurrentTime()) / ftlDuration;
        float clampedRatio = Math.Max(0f, Math.Min(1f, remainingRatio));
        Vector3 contentOffset = Vector3.Lerp(Vector3.zero, ftlOffset, clampedRatio);
        shipContent.transform.localPosition = contentOffset;
      }
      else
      {
        shipContent.transform.localPosition = Vector3.zero;
      }
    }
  }

  /// <summary>
  /// Empty; ClearAll still calls it along with the other clear steps.
  /// </summary>
  protected void ClearDeployedStatus()
  {
  }

  protected void UpdateDeploymentStatus()
  {
    if (deployedEventCalled != deployed)
    {
      float delay = UnityEngine.Random.Range(1f, 3f);
      ApplyDeployed(delay);
    }
  }

  /// <summary>
  /// Arriving sends ArriveIn to every active module; leaving sends LeaveIn and clears the target of
  /// each turret tester component on this object.
  /// </summary>
  protected void ApplyArrived(float delay)
  {
    IGalaxyModule[] modules = GetComponentsInChildren<IGalaxyModule>();
    if (arrived)
    {
      for (int i = 0; i < modules.Length; i++)
      {
        modules[i].ArriveIn(delay, GalaxyModuleStatusModifier.None);
      }
    }
    else
    {
      for (int j = 0; j < modules.Length; j++)
      {
        modules[j].LeaveIn(delay);
      }
      GalaxyModuleTurretTester[] components = GetComponents<GalaxyModuleTurretTester>();
      for (int k = 0; k < components.Length; k++)
      {
        components[k].Target = null;
      }
    }
    arrivedEventCalled = arrived;
  }

  protected void ApplyDeployed(float delay)
  {
    IGalaxyModuleTurret[] turrets = GetComponentsInChildren<IGalaxyModuleTurret>();
    if (deployed)
    {
      int minOrder = int.MaxValue;
      int maxOrder = int.MinValue;
      for (int i = 0; i < turrets.Length; i++)
      {
        minOrder = Math.Min(minOrder, turrets[i].OrderOfAppearance);
        maxOrder = Math.Max(maxOrder, turrets[i].OrderOfAppearance);
      }
      // Each turret unfolds 2 s plus 0.25 s per OrderOfAppearance after the given delay; e.g.
      // order 3 with a delay of 1.5 gives 1.5 + 2 + 0.75 = 4.25 s.
      float delayPerOrder = 0.25f;
      for (int j = 0; j < turrets.Length; j++)
      {
        float unfoldDelay = 2f + turrets[j].OrderOfAppearance * delayPerOrder;
        turrets[j].DeployIn(delay + unfoldDelay);
      }
    }
    else
    {
      for (int k = 0; k < turrets.Length; k++)
      {
        // Pending shoot orders are cleared before the turret is pushed to the large undeployed
        // delay.
        turrets[k].ClearAllShootOrder();
        turrets[k].DeployIn(10000f);
      }
    }
    GalaxyModuleHull[] hulls = GetComponentsInChildren<GalaxyModuleHull>();
    for (int l = 0; l < hulls.Length; l++)
    {
      // Hulls and shields use fixed delays of 1 and 2 s here, regardless of the delay argument.
      hulls[l].DeployIn(deployed ? 1 : 10000);
    }
    GalaxyModuleShield[] shields = GetComponentsInChildren<GalaxyModuleShield>();
    for (int m = 0; m < shields.Length; m++)
    {
      shields[m].DeployIn(deployed ? 2 : 10000);
    }
    deployedEventCalled = deployed;
  }

  private void InitLiveryStatus()
  {
    AffectMainLogo();
  }

  private void UpdateLiveryStatus()
  {
    // A change in any of the three livery fields reapplies all three together.
    if (usedMainLogoName != mainLogoName || usedMainLogoColor != mainLogoColor || usedIsPlayerEmpire != isPlayerEmpire)
    {
      AffectMainLogo();
    }
  }

  private void AffectMainLogo()
  {
    // Recorded first, so the next UpdateLiveryStatus compares against exactly what is sent below.
    usedMainLogoName = mainLogoName;
    usedMainLogoColor = mainLogoColor;
    usedIsPlayerEmpire = isPlayerEmpire;
    GalaxyModuleHull[] hulls = transform.GetComponentsInChildren<GalaxyModuleHull>(true);
    for (int count = ((hulls != null) ? hulls.Length : 0), i = 0; i < count; i++)
    {
      // The last argument is 0 for the player empire and 1 otherwise.
      hulls[i].SetMainLogoInformation(mainLogoName, mainLogoColor, (!isPlayerEmpire) ? 1 : 0);
    }
  }

  private void InitScanViewStatus()
  {
    AffectScanView();
  }

  private void UpdateScanViewStatus()
  {
    if (scanViewPrefabUsed != scanViewPrefab)
    {
      AffectScanView();
    }
  }

  private void AffectScanView()
  {
    GalaxyModuleHull[] hulls = transform.GetComponentsInChildren<GalaxyModuleHull>(true);
    for (int count = ((hulls != null) ? hulls.Length : 0), i = 0; i < count; i++)
    {
      hulls[i].SetScanViewIcon(scanViewPrefab);
    }
    // Recorded after applying, so later frames skip the update until the inspector reference
    // changes.
    scanViewPrefabUsed = scanViewPrefab;
  }

  private void InitShieldStatus()
  {
    SetShieldStatus(shieldPowered);
  }

  private void UpdateShieldStatus()
  {
    if (usedShieldPowered != shieldPowered)
    {
      SetShieldStatus(shieldPowered);
    }
    if (usedShieldData != shieldData)
    {
      SetShieldData(shieldData);
    }
    // While autoBlink is on, every shield blinks at most once per half second.
    if (autoBlink && Time.time > nextBlinkUnityTime)
    {
      DoShieldBlink();
      nextBlinkUnityTime = Time.time + 0.5f;
    }
  }

  private void DoShieldBlink()
  {
    GalaxyModuleShield[] shields = GetComponentsInChildren<GalaxyModuleShield>(true);
    for (int i = 0; i < shields.Length; i++)
    {
      shields[i].Blink();
    }
  }

  /// <summary>
  /// Applies the powered flag to every shield, inactive ones included, and records it so
  /// UpdateShieldStatus stops reapplying it.
  /// </summary>
  private void SetShieldStatus(bool shieldPowered)
  {
    GalaxyModuleShield[] shields = GetComponentsInChildren<GalaxyModuleShield>(true);
    for (int i = 0; i < shields.Length; i++)
    {
      shields[i].ShieldPowered = this.shieldPowered;
    }
    usedShieldPowered = shieldPowered;
  }

  /// <summary>
  /// Gives the same data reference to every shield, inactive ones included.
  /// </summary>
  private void SetShieldData(HxFxShieldData shieldData)
  {
    GalaxyModuleShield[] shields = GetComponentsInChildren<GalaxyModuleShield>(true);
    for (int i = 0; i < shields.Length; i++)
    {
      shields[i].ShieldData = shieldData;
    }
    usedShieldData = shieldData;
  }

  public void SetDestination(Vector3 destination, Vector3 destinationDirection)
  {
    hasDestination = true;
    this.destination = destination;
    this.destinationDirection = destinationDirection;
  }

  protected void UpdateThrust()
  {
    if (hasDestination)
    {
      // Uses the renderer system's delta time rather than Time.deltaTime.
      float currentDeltaTime = hxFxSystemTimeParameter.CurrentDeltaTime;
      Vector3 toDestination = destination - mainHolder.transform.position;
      float distance = toDestination.magnitude;
      Vector3 direction = (distance > 0f) ? (toDestination / distance) : Vector3.zero;
      // For a horizontal direction this is perpendicular to it on the horizontal plane; e.g.
      // (1,0,0) gives (0,0,1).
      Vector3 lateral = new Vector3(-direction.z, direction.y, direction.x);
      float axialPower = 0f;
      // Axial power is a PD law: a pull proportional to distance plus damping of the speed along
      // the direction, clamped to plus or minus maxPowerFactor. With the defaults, a ship at rest
      // 5 units away gets 5, clamped to 1.
      float axialDamping = derivativeFactor * Vector3.Dot(direction, target.Speed);
      float axialPull = proportionalFactor * distance;
      axialPower = Math.Max(-maxPowerFactor, Math.Min(maxPowerFactor, axialDamping + axialPull));
      float lateralPower = 0f;
      // The lateral axis has damping only, which cancels sideways drift.
      float lateralDamping = derivativeFactor * Vector3.Dot(lateral, target.Speed);
      lateralPower = Math.Max(-maxPowerFactor, Math.Min(maxPowerFactor, lateralDamping));
      Vector3 thrust = axialPower * direction + lateralPower * lateral;
      float thrustMagnitude = thrust.magnitude;
      // With zero thrust, the effects still get a direction: the one toward the destination.
      Vector3 thrustDirection = (thrustMagnitude > 0f) ? (thrust / thrustMagnitude) : direction;
      // Can exceed 1, because the two axes are clamped separately before they are combined.
      float thrustPowerforEffects = Math.Abs(thrustMagnitude) / maxPowerFactor;
      for (int i = 0; i < galaxyModuleThrusters.Count; i++)
      {
        galaxyModuleThrusters[i].SetThrustData(thrustDirection, thrustPowerforEffects);
      }
      float speed = target.Speed.magnitude;
      Vector3 speedDirection = (speed > 0f) ? (target.Speed / speed) : Vector3.zero;
      // Friction and thrust are first applied over half a step to get a midpoint speed; solid
      // friction is capped at the current speed, so on its own it cannot reverse the motion.
      float halfStepSolidFriction = Math.Min(solidFrictionFactor * (0.5f * currentDeltaTime), speed);
      float halfStepFluidFriction = fluidFrictionFactor * speed * (0.5f * currentDeltaTime);
      Vector3 halfStepSpeedChange = -(halfStepSolidFriction + halfStepFluidFriction) * speedDirection + thrust * 0.5f * currentDeltaTime;
      Vector3 halfStepSpeed = target.Speed + halfStepSpeedChange;
      float halfStepSpeedMagnitude = halfStepSpeed.magnitude;
      Vector3 halfStepSpeedDirection = (halfStepSpeedMagnitude > 0f) ? (halfStepSpeed / halfStepSpeedMagnitude) : Vector3.zero;
      // The full-step change is computed again, this time from the midpoint speed.
      float solidFriction = Math.Min(solidFrictionFactor * currentDeltaTime, halfStepSpeedMagnitude);
      float fluidFriction = fluidFrictionFactor * halfStepSpeedMagnitude * currentDeltaTime;
      Vector3 speedChange = -(solidFriction + fluidFriction) * halfStepSpeedDirection + thrust * currentDeltaTime;
      // Midpoint integration: position advances with the half-step speed, while the stored speed
      // receives the full-step change.
      mainHolder.transform.position += halfStepSpeed * currentDeltaTime;
      target.Speed = target.Speed + speedChange;
      Matrix4x4 worldToLocalMatrix = mainHolder.transform.worldToLocalMatrix;
      // The destination direction in holder space, flattened onto the local horizontal plane;
      // Atan2(x, z) gives the signed yaw from local forward, e.g. local (1, 0, 1) gives π/4.
      Vector3 localHeading = worldToLocalMatrix.MultiplyVector(destinationDirection);
      localHeading.y = 0f;
      float yawError = (float)Math.Atan2(localHeading.x, localHeading.z);
      float yawSpeed = rotationalSpeed;
      // Same PD law on yaw, clamped to plus or minus maxRotationPowerFactor. rotationalSpeed is in
      // radians per second, and halfStepRotationalSpeed is its half-step value.
      float yawPower = Math.Max(-maxRotationPowerFactor, Math.Min(maxRotationPowerFactor, rotationalD * yawSpeed + rotationalP * yawError));
      float halfStepRotationalSpeed = rotationalSpeed + yawPower * currentDeltaTime * 0.5f;
      rotationalSpeed = rotationalSpeed + yawPower * currentDeltaTime;
      // Converts the angle for this frame from radians to degrees; multiplying on the left applies
      // the yaw in the parent's frame.
      Quaternion yawStep = Quaternion.Euler(new Vector3(0f, halfStepRotationalSpeed * currentDeltaTime * 180f / Mathf.PI, 0f));
      mainHolder.transform.localRotation = yawStep * mainHolder.transform.localRotation;
      for (int j = 0; j < galaxyModuleThrusters.Count; j++)
      {
        // Rotational effects receive the holder's up axis and a yaw power normalised to the range
        // -1 to 1.
        galaxyModuleThrusters[j].SetRotationalThrustData(mainHolder.transform.up, yawPower / maxRotationPowerFactor);
      }
    }
  }

  private void InitGalaxyThrusters()
  {
    // The list is rebuilt from scratch, inactive thrusters included, so repeated calls do not
    // duplicate entries.
    GalaxyModuleThruster[] thrusters = GetComponentsInChildren<GalaxyModuleThruster>(true);
    galaxyModuleThrusters.Clear();
    for (int i = 0; i < thrusters.Length; i++)
    {
      GalaxyModuleThruster galaxyModuleThruster = thrusters[i];
      galaxyModuleThrusters.Add(galaxyModuleThruster);
    }
  }

  private void ClearGalaxyThrusters()
  {
    galaxyModuleThrusters.Clear();
  }

  private void InitGalaxyTurretHatches()
  {
    // Each turret, inactive ones included, gets the prefab of the first hatch entry whose
    // TurretType matches; turrets with no match get nothing.
    GalaxyModuleTurret[] turrets = GetComponentsInChildren<GalaxyModuleTurret>(true);
    foreach (GalaxyModuleTurret galaxyModuleTurret in turrets)
    {
      if (hatches != null)
      {
        foreach (TurretTypeAndPrefab hatch in hatches)
        {
          if (hatch.TurretType == galaxyModuleTurret.TurretType)
          {
            galaxyModuleTurret.ForceLoadIFN();
            galaxyModuleTurret.SpawnHatchIFN(hatch.Prefab);
            break;
          }
        }
      }
    }
  }

  #region Public Properties

  public int RendererContextIndex
  {
    get
    {
      return rendererContextIndex;
    }
  }

  public GameObject MainHolder
  {
    get
    {
      return mainHolder;
    }
  }

  public bool Selected
  {
    get
    {
      return selected;
    }
    set
    {
      // Setting the same value does nothing; otherwise SetSelected also forwards the value to the
      // feedback component.
      if (value != selected)
        SetSelected(value);
    }
  }

  public bool Highlighted
  {
    get
    {
      return highlighted;
    }
    set
    {
      // Same guard as Selected, forwarding through SetHighlighted.
      if (value != highlighted)
        SetHighlighted(value);
    }
  }

  public GameObject ShipPrefab
  {
    get
    {
      return shipPrefab;
    }
    set
    {
      // Assigning the current prefab again does nothing, which is why OnEnable assigns null first
      // to force a rebuild.
      if (shipPrefab != value)
      {
        // Destroy spawned children
        while (transform.childCount > 0)
          DestroyImmediate(transform.GetChild(0).gameObject);

        shipContent = null;

        // Clear all
        ClearAll();

        // Set new spaceShip prefab
        shipPrefab = value;

        // Insert spawned child
        if (shipPrefab != null)
        {
          // Instantiate prefab as child
          InstanciateShipPrefabCopy();

          // Get Spaceship main holder
          RefreshMainHolderIFN();

          // If the SpaceShipTester is already loaded (actually this setter can be called before the Start, in this case the InstanciateShipPrefabCopy does the job)
          if (loaded)
          {
            // Init of all specific features
            ForceLoadModule();
            // Same sequence as in Load; ForceLoadModule runs first, so every module gets
            // ForceLoadIFN before any status is set.
            InitLiveryStatus();
            InitArrivedStatus();
            InitGalaxyThrusters();
            InitDeployedStatus();
            InitDestructionStatus();
            InitShieldStatus();
            InitScanViewStatus();
            InitGalaxyTurretHatches();
          }
        }
      }
    }
  }

  #endregion

  #region MonoBehaviour Methods

  public IEnumerator Start()
  {
    // We expect the renderer service to be already available
    IHxFxSystem hxFxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(rendererContextIndex);
    if (hxFxSystem != null)
    {
      // Load spaceShipe directly
      Load(hxFxSystem);
    }
    else
    {
      // No renderer, wait for it (For Editor Edit mode)
      StartCoroutine(WaitForRendererService());
    }

    // Start finishes after one frame; any waiting for the renderer happens in its own coroutine.
    yield return null;
  }


  public void Load(IHxFxSystem fxSystem)
  {
    // Storing the time parameter lets Update run past its early return.
    hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();

    // If no child, this is the first instantiation, instantiate if prefab is set
    if ((transform.childCount == 0) && (shipPrefab != null))
    {
      // Instantiate prefab as child
      InstanciateShipPrefabCopy();
    }
    // Else we will only use the copy
    else if (transform.childCount > 0)
      shipContent = transform.GetChild(0).gameObject;

    // Get Spaceship main holder
    RefreshMainHolderIFN();


    // Init of all specific features
    ForceLoadModule();
    InitLiveryStatus();
    InitArrivedStatus();
    InitGalaxyThrusters();
    InitDeployedStatus();
    InitDestructionStatus();
    InitShieldStatus();
    InitScanViewStatus();
    InitGalaxyTurretHatches();

    // From here on, the ShipPrefab setter reinitialises at once instead of leaving that to Load.
    loaded = true;
  }

  public void OnDestroy()
  {
    loaded = false;

    // Dropped so a later RefreshMainHolderIFN searches for the holder again.
    mainHolder = null;
  }

  public void OnDisable()
  {
    this.disableCalled = true;
  }

  public void OnEnable()
  {
    // After a disable, re-enabling rebuilds the ship: clearing and restoring ShipPrefab destroys
    // the child copy and spawns a fresh one.
    if (this.disableCalled)
    {
      GameObject previousPrefab = this.ShipPrefab;
      this.ShipPrefab = null;
      this.ShipPrefab = previousPrefab;
      this.disableCalled = false;
    }
  }

  /// <summary>
  /// Feedback meshes are drawn through Graphics.DrawMesh, so they last only for the frame that
  /// issues them and need no cleanup.
  /// </summary>
  public void Update()
  {
    // Get SpaceShip Tester Manager
    if (galaxySpaceShipTesterManager == null)
      galaxySpaceShipTesterManager = Cyrotor.Unity.Framework.Services.GetService<GalaxySpaceShipTesterManager>();

    // Selection
    if (galaxySpaceShipTesterManager != null)
    {
      // Selection comes from the manager's SelectedSpaceShip; the selected field set through
      // Selected is not read here.
      if (galaxySpaceShipTesterManager.SelectedSpaceShip == this)
      {
        if ((selectionMeshFilter == null) && (selectionPrefab != null))
          selectionMeshFilter = selectionPrefab.GetComponent<MeshFilter>();
        if ((selectionMeshRenderer == null) && (selectionPrefab != null))
          selectionMeshRenderer = selectionPrefab.GetComponent<MeshRenderer>();

        if ((selectionMeshFilter != null) && (selectionMeshRenderer != null))
        {
          // The prefab's own world matrix is combined with this object's, placing the feedback
          // mesh relative to the tester.
          Graphics.DrawMesh(
              selectionMeshFilter.sharedMesh,
              transform.localToWorldMatrix * selectionPrefab.transform.localToWorldMatrix,
              selectionMeshRenderer.sharedMaterial, 0);
        }
      }
      if (galaxySpaceShipTesterManager.HighlightedSpaceShip == this)
      {
        if ((highlightMeshFilter == null) && (highlightPrefab != null))
          highlightMeshFilter = highlightPrefab.GetComponent<MeshFilter>();
        if ((highlightMeshRenderer == null) && (highlightPrefab != null))
          highlightMeshRenderer = highlightPrefab.GetComponent<MeshRenderer>();

        if ((highlightMeshFilter != null) && (highlightMeshRenderer != null))
        {
          Graphics.DrawMesh(
              highlightMeshFilter.sharedMesh,
              transform.localToWorldMatrix * highlightPrefab.transform.localToWorldMatrix,
              highlightMeshRenderer.sharedMaterial, 0);
        }
      }
    }

    if (hxFxSystemTimeParameter == null)
      return;

    // Arrival runs before destruction; when destruction calls ApplyArrived, it records the state,
    // so the next frame's UpdateArrivedStatus sees no change.
    UpdateArrivedStatus();

    UpdateDeploymentStatus();

    UpdateThrust();

    UpdateDestructionStatus();

    UpdateShieldStatus();

    UpdateLiveryStatus();

    UpdateScanViewStatus();
  }

  #endregion

  #region Methods

  protected void ForceLoadModule()
  {
    // Without the includeInactive argument, only active modules are reached.
    IGalaxyModule[] components = GetComponentsInChildren<IGalaxyModule>();
    for (int i = 0; i < components.Length; i++)
      components[i].ForceLoadIFN();
  }

  private void RefreshMainHolderIFN()
  {
    // First GalaxyTarget, inactive ones included; UpdateThrust reads and writes its Speed.
    GalaxyTarget[] components = GetComponentsInChildren<GalaxyTarget>(true);
    if (components.Length > 0)
    {
      target = components[0];
    }
    else
    {
      target = null;
    }
    // An existing holder is kept; ClearAll resets it, so a new prefab looks it up again.
    if (mainHolder == null)
    {
      mainHolder = this.gameObject;
      for (int i = mainHolderParentCount; i > 0; i--)
      {
        // Needs at least mainHolderParentCount ancestors above this object.
        mainHolder = mainHolder.transform.parent.gameObject;
      }
    }
  }

  private void ClearAll()
  {
    // Per-feature clearing runs only once loaded; the target, content and holder references are
    // dropped either way.
    if (loaded)
    {
      // Clear deployed status
      ClearDeployedStatus();

      // Clear thrusters
      ClearGalaxyThrusters();

      // Clear destruction status
      ClearDestructionStatus();
    }

    // Clear target
    target = null;
    shipContent = null;
    mainHolder = null;
  }

  private void InstanciateShipPrefabCopy()
  {
    // Scale is read before reparenting and written back as the local scale, so the copy keeps its
    // prefab scale relative to this object; position and rotation are reset to sit on it.
    shipContent = Instantiate(shipPrefab);

    // holder scale adjustment to prefab
    Vector3 localScale = shipContent.transform.localScale;
    shipContent.transform.parent = transform;
    shipContent.transform.localPosition = Vector3.zero;
    shipContent.transform.localRotation = Quaternion.identity;
    shipContent.transform.localScale = localScale;
  }

  /// <summary>
  /// Intersects the mouse ray with the horizontal plane at height y; collide is false when the ray
  /// is parallel to the plane or meets it behind the camera. E.g. origin y 10, direction y -0.5 and
  /// plane y 0 give a distance of 20.
  /// </summary>
  private Vector3 MouseProjectedPosOnPlaneY(Camera camera, float y, out bool collide)
  {
    Vector3 mousePos = Input.mousePosition;
    Ray ray = camera.ScreenPointToRay(mousePos);
    Vector3 result = Vector3.zero;
    collide = (ray.direction.y != 0f);
    if (collide)
    {
      float rayDistance = (y - ray.origin.y) / ray.direction.y;
      collide = (rayDistance > 0f);
      if (collide)
      {
        result = ray.origin + ray.direction * rayDistance;
      }
    }
    return result;
  }

  /// <summary>
  /// Stores the flag and forwards it to a GalaxyHighlightAndSelectionFeedback on this object, if
  /// there is one.
  /// </summary>
  private void SetSelected(bool selectedValue)
  {
    selected = selectedValue;
    GalaxyHighlightAndSelectionFeedback galaxyHighlightAndSelectionFeedback =
        GetComponent<GalaxyHighlightAndSelectionFeedback>();
    if (galaxyHighlightAndSelectionFeedback != null)
    {
      galaxyHighlightAndSelectionFeedback.Selected = selected;
    }
  }

  private void SetHighlighted(bool highlightedValue)
  {
    // Same as SetSelected, for the highlight flag.
    highlighted = highlightedValue;
    GalaxyHighlightAndSelectionFeedback galaxyHighlightAndSelectionFeedback =
        GetComponent<GalaxyHighlightAndSelectionFeedback>();
    if (galaxyHighlightAndSelectionFeedback != null)
    {
      galaxyHighlightAndSelectionFeedback.Highlighted = highlighted;
    }
  }

  private void LaunchDeactivation()
  {
    // Asks every active GalaxyModule child to deactivate after deactivatingDuration.
    foreach (IGalaxyModule module in GetComponentsInChildren<GalaxyModule>())
    {
      module.DeactivateIn(deactivatingDuration);
    }
  }

  private IEnumerator WaitForRendererService()
  {
    IHxFxSystem hxFxSystem = null;
    ScanViewBattleRenderer scanViewBattleRender = null;

    // Polls both services once per frame until both are found; only the renderer system is passed
    // to Load.
    while (hxFxSystem == null || scanViewBattleRender == null)
    {
      bool hxFxSystemFound = hxFxSystemLoader.TryGetService(out hxFxSystem, rendererContextIndex, this.gameObject);
      bool scanViewRendererFound = scanViewRendererLoader.TryGetService(out scanViewBattleRender, rendererContextIndex, this.gameObject);

      if (!hxFxSystemFound || !scanViewRendererFound)
        yield return null;
    }

    Load(hxFxSystem);
  }

  private IEnumerator WaitForAudioService()
  {
    // A warning is logged at 100, 200, 400, 800 frames and so on, because the interval doubles
    // after each one.
    int warnIndex = 0;
    int warnLoopWarning = 100;
    IAudioService audioService = null;
    while (audioService == null)
    {
      audioService = Cyrotor.Unity.Framework.Services.GetService<IAudioService>();
      if (audioService == null)
      {
        warnIndex++;
        if ((warnIndex % warnLoopWarning) == 0)
        {
          warnLoopWarning *= 2;
          Cyrotor.Diagnostics.LogWarning("Still waiting service {0} by component {1} in {2} for {3} iterations.",
                        typeof(IAudioService).ToString(), this.GetType().ToString(), gameObject.name, warnIndex);
        }
        yield return null;
      }
    }
  }

  #endregion

  #region Nested Types

  /// <summary>
  /// Inspector entry pairing a turret type string with the hatch prefab spawned for turrets of that
  /// type.
  /// </summary>
  [Serializable]
  private struct TurretTypeAndPrefab
  {
    public string TurretType;
    public GameObject Prefab;
  }

  #endregion
}
