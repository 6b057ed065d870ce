using System;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Graphics;
using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// Modle sur lequel l'artiste s'est bas pour faire les tourelles et les mat, chainer les noms de méthodes avec celui là
/// </summary>
public class GalaxyModuleTurretThreeAxis : GalaxyModuleTurret
{
    /// <summary>
    /// Shader property that receives the time at which OnDeactivateIn was called; its id is
    /// resolved on first use into deactivateTimePropertyNameId.
    /// </summary>
    public static readonly string DeactivateTimePropertyName = "_DeactivateTime";

    /// <summary>
    /// Shader property refreshed with CurrentTime() in every Update; its id is cached in
    /// currentTimePropertyNameId.
    /// </summary>
    public static readonly string CurrentTimePropertyName = "_CurrentTime";

    /// <summary>
    /// States handled by StateMachineStep. Unbinding and unloading put the machine back at Entry.
    /// StateMachineStep returns at once on Invalid, and LateUpdate also uses Invalid as the
    /// starting value of its previous-state variable.
    /// </summary>
    public enum TurretStateEnum
    {
        Entry,
        Loading,
        Sheathed,

        AligningSheathing,
        Sheathing,

        Unsheathing,
        Idle,

        Aligning,
        
        SlowShooting,
        FastShooting,
        VeryFastShooting,
        ContinuousShooting,

        Invalid,
    }

    /// <summary>
    /// Result of UpdateLodStatus. NotDefined holds only until the first distance check after
    /// binding or unbinding; TooFar moves every renderer to layer 0 in ApplyVisibilityToRenderer.
    /// </summary>
    public enum LodStateEnum
    {
        NotDefined,
        InRange,
        TooFar,
    }

    public enum LodBehaviourEnum
    {
        NotDefined,
        AlwaysVisible,
        MediumTop,
        MediumTopMoreVisible,
        MediumSide,
        MediumSideMoreVisible,
        SmallTop,
        SmallTopMoreVisible,
        SmallSide,
        SmallSideMoreVisible,
    }

    /// <summary>
    /// Highest muzzle suffix that RecursiveBindToSkeleton tries. Its loop includes this value, so
    /// suffixes 00 to 04 are matched, five muzzles at most.
    /// </summary>
    private static readonly int MaxCannonCount = 4;

    /// <summary>
    /// Prefix of the per-muzzle animator triggers. BindToSkeleton appends a two-digit index, so
    /// muzzle slot 2 uses TriggerAttack02.
    /// </summary>
    private static readonly string TriggerAttackFormat = "TriggerAttack";
    
    /// <summary>
    /// Static and shared by all turrets; -1 means Shader.PropertyToID has not been called yet.
    /// </summary>
    private static int deactivateTimePropertyNameId = -1;

    private static int currentTimePropertyNameId = -1;

    /// <summary>
    /// Animator bool set true when Sheathed starts unsheathing and set false when AligningSheathing
    /// hands over to Sheathing.
    /// </summary>
    private static readonly string AnimatorPropertyNameUnsheathe = "BoolUnsheathe";
    
    /// <summary>
    /// The three bools below are held true while FastShooting, VeryFastShooting and
    /// ContinuousShooting run, and are cleared by the matching leave hooks.
    /// </summary>
    private static readonly string AnimatorPropertyNameAttackFast = "BoolAttack1-10";
    
    private static readonly string AnimatorPropertyNameAttackVeryFast = "BoolAttack1-5";

    private static readonly string AnimatorPropertyNameAttackConstant = "BoolAttackConstantLoop";

    /// <summary>
    /// Bone names are compared exactly, by RecursiveBindToSkeleton, against every transform of the
    /// instanced prefab.
    /// </summary>
    [SerializeField]
    private string azimuthBoneName = "Azimuth";

    [SerializeField]
    private string elevationBoneName = "Elevation";

    /// <summary>
    /// Prefix of the muzzle bones. A bone counts as a muzzle only when its name is this prefix
    /// followed by a two-digit index no greater than MaxCannonCount, so CanonEx01 is muzzle 1.
    /// </summary>
    [SerializeField]
    private string muzzleBoneFormat = "CanonEx";

    /// <summary>
    /// Seconds spent in Unsheathing and in Sheathing. It is also the lead before deployInUnityTime
    /// at which Sheathed starts to unsheathe.
    /// </summary>
    [SerializeField]
    private float deploymentDuration = 2f;

    /// <summary>
    /// Seconds that AligningSheathing spends turning toward poseDirection before it starts the
    /// sheathe animation.
    /// </summary>
    [SerializeField]
    private float sheathingAlignementDuration = 1f;

    /// <summary>
    /// Animator.StringToHash results, filled in OnTurretBinded only when the instance has an
    /// enabled Animator.
    /// </summary>
    private int animatorPropertyNameUnsheatheId = -1;

    private int animatorPropertyNameAttackFastId = -1;

    private int animatorPropertyNameAttackVeryFastId = -1;

    private int animatorPropertyNameAttackConstantId = -1;

    /// <summary>
    /// Time at which the current transitional state began. AligningSheathing, Sheathing and
    /// Unsheathing measure their durations from it.
    /// </summary>
    private float timeOfStartTransition = -1;

    /// <summary>
    /// Rotation from the turret configuration that RotateTowardPosition removes from and reapplies
    /// to the bone rotations; identity when the prefab has no configuration.
    /// </summary>
    private Quaternion conventionBonePose = Quaternion.identity;

    /// <summary>
    /// Inverse of the convention pose combined with the gun pose. It is applied to local axis
    /// vectors when computing poseDirection and the missile and beam directions in CreateParticle.
    /// </summary>
    private Quaternion conventionGunBonePose = Quaternion.identity;

    /// <summary>
    /// False only for MissileWithoutAnimation turrets. In that case the bones are never rotated and
    /// every particle leaves along the muzzle's converted up axis.
    /// </summary>
    private bool alignToTarget = true;

    /// <summary>
    /// When false, multi-shot non-beam orders always use SlowShooting. Beams still switch to
    /// ContinuousShooting because their test comes first.
    /// </summary>
    private bool useFastOrVeryFastShooting = true;

    /// <summary>
    /// Shots per second above which an order leaves FastShooting for the next tier. It is 30
    /// animation frames per second divided by the frames between shots, so 3 frames would give 10
    /// shots per second.
    /// </summary>
    private float fastShootFrequency  = 30f / GalaxyTurretConfiguration.DefaultAnimationFrameBetweenFastShoot;

    private float veryFastShootFrequency  = 30f / GalaxyTurretConfiguration.DefaultAnimationFrameBetweenVeryFastShoot;

    /// <summary>
    /// Local direction the barrels face before sheathing. AligningSheathing aims at the world point
    /// 100 units along it.
    /// </summary>
    private Vector3 poseDirection = new Vector3 ( 1.0f , 0.0f , 0.0f );

    /// <summary>
    /// When set, ChangeState logs every transition together with the time spent in the previous
    /// state.
    /// </summary>
    public bool Verbose;

    /// <summary>
    /// Set by BindToSkeleton when the azimuth bone, the elevation bone or every muzzle is missing;
    /// LateUpdate then does nothing for this instance.
    /// </summary>
    private bool invalidSkeleton;

    private Transform azimuthTransform;

    private Transform elevationTransform;

    /// <summary>
    /// Indexed by muzzle slot. After BindToSkeleton, muzzleColliders and attackTriggerIds hold
    /// matching entries at the same indexes.
    /// </summary>
    private List<Transform> muzzleTransforms;

    private List<HxFxCollider> muzzleColliders;

    /// <summary>
    /// Round-robin muzzle used by shots counted from time. Shots triggered by an animator event use
    /// the muzzle index carried by the event.
    /// </summary>
    private int currentMuzzleIndex;

    private Animator turretAnimator;

    /// <summary>
    /// Component on the turret instance that forwards animator events to this module;
    /// OnTurretUnbinded detaches it.
    /// </summary>
    private ModuleTurretMecanimEventReceiver moduleTurretMecanimEventReceiver;

    private List<int> attackTriggerIds;

    private TurretStateEnum turretState;

    private GalaxyTurretConfiguration.TurretTypeEnum turretConfigurationType;

    /// <summary>
    /// Time after which the turret is visible. float.MaxValue means no arrival is scheduled, which
    /// keeps the turret hidden.
    /// </summary>
    private float arriveInUnityTime = float.MaxValue;

    /// <summary>
    /// Time from which the turret is hidden. From this time Idle takes no new order and the
    /// aligning and shooting states drop the order they are running.
    /// </summary>
    private float leaveInUnityTime = float.MaxValue;

    /// <summary>
    /// Time at which the turret should be fully deployed. Sheathe sets it to float.MaxValue, which
    /// makes Idle start the path back to the sheathed pose.
    /// </summary>
    private float deployInUnityTime = float.MaxValue;

    /// <summary>
    /// -1 means unknown, 0 hidden and 1 shown. ShowHideWeaponFx skips any call whose value is
    /// already stored, and -1 makes the next call run.
    /// </summary>
    private int weaponFxVisible = -1;

    /// <summary>
    /// Seconds of delay, converted from animation frames at 30 per second. It is subtracted from
    /// the elapsed time before fast shots are counted without events.
    /// </summary>
    private float delayBetweenStartFastOrVeryFastShootAndFirstShot;

    /// <summary>
    /// When true, fast and very fast shots are counted from time in UpdateFastOrVeryFastShooting
    /// instead of arriving as animator events.
    /// </summary>
    private bool noEventInFastOrVeryFastShooting;

    public override float DeploymentDuration { get { return deploymentDuration; } }

    /// <summary>
    /// While a prefab switch is pending, the turret acts as if it were not deployed. It therefore
    /// sheathes before Sheathed swaps the instance.
    /// </summary>
    private float DeployInUnityTimeOrNeedToChangeTurret { get { return WantToSwithTurretPrefab ? float.MaxValue : deployInUnityTime; } }

    /// <summary>
    /// Order being aligned to or fired; null between orders. shotCount counts the shots already
    /// emitted for it.
    /// </summary>
    private TurretShootOrder currentShootOrder;

    private float debugUnityTimeTransitionChange = -1;

    private int shotCount;

    /// <summary>
    /// Stop sound to post when continuous firing ends or the module unloads; null when no
    /// continuous fire is running.
    /// </summary>
    private AudioMaterial stopContinuousFiringAudioMaterial;

    private Renderer[] turretRenderers;

    /// <summary>
    /// One block shared by all renderers of the instance; it carries the current and deactivate
    /// times.
    /// </summary>
    private MaterialPropertyBlock rendererMaterialPropertyBlock;

    private ILodService lodService;

    private LodStateEnum lodState = LodStateEnum.NotDefined;

    [SerializeField]
    private LodContextIndex lodContext = LodContextIndex.Auto;



    /// <summary>
    /// Camera distance below which the turret counts as InRange; float.MaxValue when no LOD service
    /// was found.
    /// </summary>
    private float lodRange;

    private Camera cameraForLodState;


    /// <summary>
    /// Queues the order through the base class. It then only logs when a non-missile order reaches
    /// a turret that does not aim; the order is queued in either case.
    /// </summary>
    public override void AddTurretShootOrder ( TurretShootOrder turretShootOrder )
    {
        base.AddTurretShootOrder ( turretShootOrder );
        if (WantToSwithTurretPrefab == false && alignToTarget == false &&
            turretShootOrder.GalaxyWeaponDefinition.WeaponType != GalaxyWeaponDefinition.WeaponTypeEnum.Missile )
        {
            Diagnostics.LogError ( "[Turret] In {0}, a not missile weapon has been to a turret that dont align to target. TurretType = [{1}], TurretShootOrder = {2}" , name , turretConfigurationType , turretShootOrder.ToString() );
        }
    }

    /// <summary>
    /// Splits the frame's time across states. Each StateMachineStep moves startTimeToUpdateLocal
    /// forward by the time it used, and the loop repeats while the state keeps changing. For
    /// example, in a 0.1 s frame where Unsheathing ends after 0.03 s, Idle and Aligning share the
    /// remaining 0.07 s in the same frame.
    /// </summary>
    public override void LateUpdate ( )
    {
        base.LateUpdate ( );
        if (invalidSkeleton)
        {
            return;
        }

        if (Loaded == false)
        {
            return;
        }

        // LOD must be refreshed before visibility, because ApplyVisibilityToRenderer reads
        // lodState.
        UpdateLodStatus();
        ApplyVisibilityToRenderer();


        float startTimeToUpdateLocal = CurrentTime();
        float currentDeltaTime = CurrentDeltaTime();

        int loop = 0;
        // Limits transitions per frame, so a cycle of states that uses no time cannot stall the
        // frame.
        int maxLoop = 20;
        TurretStateEnum previous = TurretStateEnum.Invalid;
        float endTime = startTimeToUpdateLocal + currentDeltaTime;
        do
        {
            previous = turretState;
            StateMachineStep (ref startTimeToUpdateLocal, endTime );

            loop++;

        }
        while (previous != turretState && loop < maxLoop);

        if (loop >= maxLoop)
        {
            Diagnostics.LogError("[Turret] In {0}, there is something wrong happening in the state machine, {1} transition has been done", name, loop);
        }
    }

    /// <summary>
    /// Returns null between orders, because every exit from a shooting or aligning state clears
    /// currentShootOrder.
    /// </summary>
    public override IGalaxyTarget GetLastTarget()
    {
        if (currentShootOrder == null)
        {
            return null;
        }

        return currentShootOrder.Target;
    }

    /// <summary>
    /// Aims at the target's predicted position at startTime. The aim must be reached by the order's
    /// start time, or by its end time when AlignAtEnd is set.
    /// </summary>
    public void RotateTowardTarget(TurretShootOrder nextTurretShootOrder , float startTime , float endTime)
    {
        Vector3 shootPosition = PredictedPosition(nextTurretShootOrder, startTime);
        // we want to align at shootting time, if we have aligning time it depends of parameter AlignAtEnd
        float firstDateOfAlignement = nextTurretShootOrder.AlignAtEnd ? nextTurretShootOrder.EndShootTime : nextTurretShootOrder.StartShootTime;
        RotateTowardPosition ( shootPosition , firstDateOfAlignement , startTime , endTime );
    }

    /// <summary>
    /// Moves both bones part of the way toward shootPosition. The fraction is the slice length
    /// divided by the time left before firstDateOfAlignement, capped at 1. A 0.1 s slice with 0.4 s
    /// left gives 0.25, so repeated calls arrive by the deadline; a deadline already reached turns
    /// the bones fully in one call.
    /// </summary>
    public void RotateTowardPosition ( Vector3 shootPosition , float firstDateOfAlignement , float startTime , float endTime )
    {
        float duration = endTime - startTime;

        float alignementDuration = Math.Max ( 0f, (firstDateOfAlignement - startTime )) ;
        float alignementDurationClamped = alignementDuration > 0f ? Math.Min ( 1f, duration / alignementDuration) : 1f;

        // bone

        Quaternion inverseConventionBonePose = Quaternion.Inverse ( conventionBonePose );

        // Azimuth bone

        Matrix4x4 worldToAzimuthParent = azimuthTransform.parent.worldToLocalMatrix;

        // Target expressed in the azimuth parent's space and flattened to its horizontal plane, so
        // the azimuth bone only yaws.
        Vector3 targetLocalInAzimuthParentDir = worldToAzimuthParent.MultiplyPoint ( shootPosition );
        targetLocalInAzimuthParentDir.y = 0f;

        Quaternion targetLocalLocalInAzimuthRotation = Quaternion.LookRotation ( targetLocalInAzimuthParentDir );

        // Current local rotation with the convention pose removed, so it can be compared with the
        // plain look rotation.
        Quaternion initialAzimuthLocalRotation = azimuthTransform.transform.localRotation * inverseConventionBonePose;

        Quaternion targetInterpolateAzimuthLocalRotation = Quaternion.Slerp ( initialAzimuthLocalRotation, targetLocalLocalInAzimuthRotation , alignementDurationClamped );

        // Only the yaw of the interpolated rotation is kept; the convention pose is then reapplied
        // for the bone's own axes.
        Vector3 eulerAngles = targetInterpolateAzimuthLocalRotation.eulerAngles;
        eulerAngles.x = 0f;
        eulerAngles.z = 0f;
        targetInterpolateAzimuthLocalRotation = Quaternion.Euler ( eulerAngles ) * conventionBonePose;

        azimuthTransform.transform.localRotation = targetInterpolateAzimuthLocalRotation;

        // Elevation bone

        Matrix4x4 worldToElevationTransform = elevationTransform.worldToLocalMatrix;
        // Target in the elevation bone's own space, then rotated by the convention pose before the
        // front and back test.
        Vector3 targetLocalInElevationParent = worldToElevationTransform.MultiplyPoint ( shootPosition );
        targetLocalInElevationParent = Matrix4x4.TRS ( Vector3.zero , conventionBonePose , Vector3.one ).MultiplyVector ( targetLocalInElevationParent );

        // only change elevation for objective in front of me
        if ( targetLocalInElevationParent.z > 0f )
        {
            // Dropping the sideways component makes the look rotation a pure pitch.
            targetLocalInElevationParent.x = 0;
            Quaternion targetLocalLocalInElevationRotation = Quaternion.LookRotation ( targetLocalInElevationParent );

            // Partial pitch from identity, composed onto the current local rotation and then
            // reduced to its x angle alone.
            Quaternion targetLocalInElevationInterpolateRotation = Quaternion.Slerp(Quaternion.identity, targetLocalLocalInElevationRotation, alignementDurationClamped);

            Quaternion initialElevationLocalRotation = targetLocalInElevationInterpolateRotation * elevationTransform.transform.localRotation;
            Vector3 initialElevationLocalRotationEuler = initialElevationLocalRotation.eulerAngles;
            initialElevationLocalRotationEuler.y = 0f;
            initialElevationLocalRotationEuler.z = 0f;
            initialElevationLocalRotation = Quaternion.Euler ( initialElevationLocalRotationEuler );
            elevationTransform.transform.localRotation = initialElevationLocalRotation;
        }
    }

    /// <summary>
    /// Schedules full deployment time seconds from now. It warns when that is earlier than arrival
    /// plus deploymentDuration, because unsheathing then begins before the turret becomes visible.
    /// </summary>
    public override void DeployIn(float time)
    {
        deployInUnityTime = CurrentTime() + time;
        if(deployInUnityTime < arriveInUnityTime + deploymentDuration)
        {
            Diagnostics.LogWarning("[Turret] In {0}, not enough time is given to deploy the turret, it will works but some weird animation can occur. Deploy({1}) arriveInUnityTime = {2} DeploymentDuration {3}", DebugNameForLog(), time, arriveInUnityTime, deploymentDuration);
        }
        
    }

    /// <summary>
    /// Cancels deployment. Idle then sees needToPlay and goes through AligningSheathing back to
    /// Sheathed.
    /// </summary>
    public override void Sheathe()
    {
        deployInUnityTime = float.MaxValue;
    }

    /// <summary>
    /// Also drops the order in progress. An aligning or shooting state sees null on its next step,
    /// flushes nothing and returns to Idle.
    /// </summary>
    public override void ClearAllShootOrder()
    {
        base.ClearAllShootOrder();
        currentShootOrder = null;
    }

    public override void  MEventReady ( )
    {
        base.MEventReady ( );
    }

    /// <summary>
    /// Animator shot events act only in the fast tiers. The slow and continuous tiers emit their
    /// shots from time in UpdateSlowOrContinuousShooting.
    /// </summary>
    public override void MEventShot ( int value )
    {
        if ( turretState == TurretStateEnum.FastShooting || turretState == TurretStateEnum.VeryFastShooting )
        {
            OnEventShoot ( value );
        }
    }

    /// <summary>
    /// Writes the current time into the shared property block every frame and applies the block to
    /// all renderers.
    /// </summary>
    protected void Update ( )
    {
        if ( Loaded == false )
        {
            return;
        }
        GetOrCreateMaterialPropertyBlock ( );

        if ( currentTimePropertyNameId == -1 )
        {
            currentTimePropertyNameId = Shader.PropertyToID ( CurrentTimePropertyName );
        }

        float unityTimeToSend = CurrentTime();
        rendererMaterialPropertyBlock.SetFloat(currentTimePropertyNameId, unityTimeToSend);

        ApplyMaterialPropertyBlockToRenderers();
    }

    /// <summary>
    /// Places arrive and leave times in the past with no delay. Arrived gives arrive = -1 -
    /// deploymentDuration and no leave, so the turret is visible now. Not arrived gives leave = -1
    /// with an earlier arrive, so it is hidden now.
    /// </summary>
    protected override void ForceArrivedStatusNow(bool arrived)
    {
        base.ForceArrivedStatusNow(arrived);
        if(arrived)
        {
            leaveInUnityTime = float.MaxValue;
            arriveInUnityTime = -1f - deploymentDuration;
        }
        else
        {
            leaveInUnityTime = -1f;
            arriveInUnityTime = -2f - deploymentDuration;
        }

        ApplyVisibilityToRenderer();
    }

    /// <summary>
    /// Clears every per-instance cache and flag and returns the machine to Entry, so the next bound
    /// prefab goes through Loading again. LoadTurretConfiguration(null) restores the default turret
    /// behaviour.
    /// </summary>
    protected override void OnTurretUnbinded(GameObject instanciedTurret)
    {
        base.OnTurretUnbinded(instanciedTurret);
        currentMuzzleIndex = 0;
        azimuthTransform = null;
        elevationTransform = null;
        invalidSkeleton = false;
        muzzleTransforms.Clear ( );
        muzzleColliders.Clear ( );
        turretAnimator = null;
        turretRenderers = null;
        currentShootOrder = null;
        shotCount = 0;
        lodState = LodStateEnum.NotDefined;

        LoadTurretConfiguration(null);

        // Detaching the receiver stops animator events of the old instance from reaching this
        // module.
        if (moduleTurretMecanimEventReceiver != null)
        {
            moduleTurretMecanimEventReceiver.ForgetModuleTurret(this);
            moduleTurretMecanimEventReceiver = null;
        }

        if (attackTriggerIds != null)
        {
            attackTriggerIds.Clear();
        }

        // -1 makes the next ShowHideWeaponFx call act whatever the previous value was.
        weaponFxVisible = -1;
        ChangeState ( TurretStateEnum.Entry );
    }

    /// <summary>
    /// Binds the skeleton first so the muzzle count is known. The event receiver is attached and
    /// the animator ids are hashed only when the Animator exists and is enabled; otherwise the ids
    /// keep their previous values.
    /// </summary>
    protected override void OnTurretBinded(GameObject instanciedTurret)
    {
        base.OnTurretBinded(instanciedTurret);

        // Binding between unity prefab and logic
        BindToSkeleton ( instanciedTurret );

        // init animator
        turretAnimator = instanciedTurret.GetComponent<Animator> ( );
        if ( turretAnimator != null && turretAnimator.enabled )
        {
            moduleTurretMecanimEventReceiver = instanciedTurret.GetComponent<ModuleTurretMecanimEventReceiver>();
            if (moduleTurretMecanimEventReceiver == null)
            {
                moduleTurretMecanimEventReceiver = instanciedTurret.AddComponent<ModuleTurretMecanimEventReceiver>();
            }

            moduleTurretMecanimEventReceiver.SetGalaxyModuleTurret(this);

            animatorPropertyNameUnsheatheId = Animator.StringToHash ( AnimatorPropertyNameUnsheathe );
            animatorPropertyNameAttackFastId = Animator.StringToHash ( AnimatorPropertyNameAttackFast );
            animatorPropertyNameAttackVeryFastId = Animator.StringToHash ( AnimatorPropertyNameAttackVeryFast );
            animatorPropertyNameAttackConstantId = Animator.StringToHash ( AnimatorPropertyNameAttackConstant );
        }
        else
        {
            Diagnostics.LogWarning ( "[Turret] In {0}, missing component {1} or it is disabled" , DebugNameForLog(), typeof ( Animator ).ToString() );
        }

        weaponFxVisible = -1;

        lodState = LodStateEnum.NotDefined;

        // Includes inactive children, so the layer and property block changes reach every
        // renderer.
        turretRenderers = instanciedTurret.GetComponentsInChildren<Renderer>(true);

        ApplyVisibilityToRenderer();

        // The configuration is loaded last; it sets alignToTarget, useFastOrVeryFastShooting and
        // the tier frequencies that the shooting states read.
        LoadTurretConfiguration(instanciedTurret);
    }

    /// <summary>
    /// Reads GalaxyTurretConfiguration from the instance, or restores the defaults when the
    /// instance or the component is null, then sets the behaviour flags from the turret type.
    /// Animation frame counts become seconds or rates assuming 30 frames per second.
    /// </summary>
    protected void LoadTurretConfiguration(GameObject instanciedTurret)
    {
        GalaxyTurretConfiguration turretConfiguration = instanciedTurret != null ? instanciedTurret.GetComponent<GalaxyTurretConfiguration>() : null;
        if(turretConfiguration != null)
        {
            // Load bone effect

            turretConfigurationType = turretConfiguration.TurretType;

            conventionBonePose = Quaternion.Euler(turretConfiguration.ConventionBonePoseEulerAngle);

            Quaternion gunPose = Quaternion.Euler(turretConfiguration.GunPoseEulerAngle);

            conventionGunBonePose = Quaternion.Inverse(conventionBonePose * gunPose);

            // Load shoot params

            fastShootFrequency = 30f / turretConfiguration.AnimationFrameBetweenFastShoot;

            veryFastShootFrequency = 30f / turretConfiguration.AnimationFrameBetweenVeryFastShoot;

            // Frames to seconds: 6 frames give a 0.2 s delay before the first counted fast shot.
            delayBetweenStartFastOrVeryFastShootAndFirstShot = turretConfiguration.DelayForFastOrVeryFastShootingInAnimationFrame / 30f;

            noEventInFastOrVeryFastShooting = turretConfiguration.DontUseEventForFastOrVeryFastShoot;

            poseDirection = conventionGunBonePose * turretConfiguration.GunAlignementIdle;
        }
        else
        {
            turretConfigurationType = GalaxyTurretConfiguration.TurretTypeEnum.Default;
            conventionBonePose = Quaternion.identity;
            conventionGunBonePose = Quaternion.identity;
            fastShootFrequency = 30f / GalaxyTurretConfiguration.DefaultAnimationFrameBetweenFastShoot;
            veryFastShootFrequency = 30f / GalaxyTurretConfiguration.DefaultAnimationFrameBetweenVeryFastShoot;
            delayBetweenStartFastOrVeryFastShootAndFirstShot = 0f;
            noEventInFastOrVeryFastShooting = false;
            // Without a configuration, sheathing aims straight along local forward.
            poseDirection = Vector3.forward;
        }

        UpdateTurretBehaviourFlagsAccordingToTurretType();
    }

    /// <summary>
    /// Schedules visibility time seconds from now and cancels any pending leave.
    /// </summary>
    protected override void OnArriveIn(float time)
    {
        arriveInUnityTime = CurrentTime() + time;
        leaveInUnityTime = float.MaxValue;
        ApplyVisibilityToRenderer();
    }

    /// <summary>
    /// Schedules the leave time, from which the turret is hidden and running orders are dropped.
    /// The arrival is kept earlier than the leave.
    /// </summary>
    protected override void OnLeaveIn(float time)
    {
        leaveInUnityTime = CurrentTime() + time;
        if(arriveInUnityTime > leaveInUnityTime)
        {
            // force a small arive time in case the frontend is too far from current time
            arriveInUnityTime = leaveInUnityTime - 10f;
        }
        ApplyVisibilityToRenderer();
    }

    /// <summary>
    /// Writes the time of this call into the deactivate shader property of every renderer through
    /// the shared block.
    /// </summary>
    protected override void OnDeactivateIn(float time)
    {
        float unityTimeToSend = CurrentTime();

        GetOrCreateMaterialPropertyBlock();

        if (deactivateTimePropertyNameId == -1)
        {
            deactivateTimePropertyNameId = Shader.PropertyToID(DeactivateTimePropertyName);
        }

        rendererMaterialPropertyBlock.SetFloat(deactivateTimePropertyNameId, unityTimeToSend);

        ApplyMaterialPropertyBlockToRenderers();
    }

    /// <summary>
    /// Resolves the LOD camera and range before the first visibility pass. An Auto context is
    /// replaced once by the value AutoComputeLodBehaviour picks from TurretType, so later loads
    /// reuse that value.
    /// </summary>
    protected override void Load(IHxFxSystem fxSystem)
    {
        base.Load(fxSystem);

        cameraForLodState = fxSystem.GetUsedCamera(RendererContextIndex);
        if(lodContext == LodContextIndex.Auto) // compute the one to use from prefab name.
        {
            lodContext = AutoComputeLodBehaviour();
        }

        lodService = Cyrotor.Unity.Graphics.Services.GetService<ILodService>();
        if(lodService == null)
        {
            Diagnostics.LogWarning("Unable to find service [{0}]", typeof(ILodService));
        }

        // Without a LOD service the range is infinite, so the turret always counts as in range.
        lodRange = lodService != null ? lodService.GetRange((int)lodContext) : float.MaxValue;

        UpdateLodStatus();

        ApplyVisibilityToRenderer();
    }

    /// <summary>
    /// Posts any pending continuous-fire stop sound before the references go away. It then drops
    /// every cached reference and resets the state to Entry before the base class unloads.
    /// </summary>
    protected override void Unload()
    {
        if(stopContinuousFiringAudioMaterial != null)
        {
            PostAudioEmitterEvent(stopContinuousFiringAudioMaterial);
            stopContinuousFiringAudioMaterial = null;
        }
        azimuthTransform = null;
        elevationTransform = null;
        // The lists are cleared and set to null; BindToSkeleton creates new ones on the next bind.
        if (muzzleTransforms != null)
        {
            muzzleTransforms.Clear();
        }
        muzzleTransforms = null;
        if (muzzleColliders != null)
        {
            muzzleColliders.Clear();
        }
        muzzleColliders = null;
        turretAnimator = null;
        moduleTurretMecanimEventReceiver = null;

        if (attackTriggerIds != null)
        {
            attackTriggerIds.Clear();
        }

        turretState = TurretStateEnum.Entry;
        currentShootOrder = null;
        turretRenderers = null;
        lodService = null;
        cameraForLodState = null;

        base.Unload();
    }

    /// <summary>
    /// The turret is visible only while loaded and strictly between the arrive and leave times.
    /// Renderers go on the encounter layer when in LOD range and visible, and on layer 0 otherwise;
    /// when not loaded, only the LOD state decides the layer. Weapon effects are switched off here
    /// whenever the turret is not visible, but only Unsheathing switches them on.
    /// </summary>
    private void ApplyVisibilityToRenderer()
    {
        bool visible = false;
        if (Loaded)
        {
            float currentUnityTime = CurrentTime();
            visible = currentUnityTime > arriveInUnityTime && currentUnityTime < leaveInUnityTime;
        }

        if(turretRenderers != null)
        {
            bool loadLod = lodState != LodStateEnum.TooFar;
            if(Loaded && loadLod)
            {
                loadLod = visible;
            }

            for (int i = 0; i < turretRenderers.Length; i++)
            {
                turretRenderers[i].gameObject.layer = loadLod ? GalaxyModule.EncounterLayerIndex : 0;
            }
        }

        if(!visible)
        {
            ShowHideWeaponFx(false);
        }

    }

    /// <summary>
    /// Compares the straight-line distance from the module to the LOD camera with lodRange; 120
    /// units with a range of 100 gives TooFar.
    /// </summary>
    private void UpdateLodStatus()
    {
        Vector3 worldPosition = this.transform.position;
        Vector3 cameraPosition = cameraForLodState.transform.position;
        float distance = (worldPosition - cameraPosition).magnitude;
        lodState = (distance < lodRange) ? LodStateEnum.InRange : LodStateEnum.TooFar;
    }

    /// <summary>
    /// Runs the current state over the slice from startTime to endTime. A state either changes
    /// state and returns with startTime moved to the moment of the change, so LateUpdate runs the
    /// next state on the rest, or stays and sets startTime to endTime. needToPlay is true before
    /// the deploy time or while a prefab switch is pending, and needToSheathe is true once the
    /// leave time is reached.
    /// </summary>
    private void StateMachineStep ( ref float startTime , float endTime )
    {
        bool needToPlay = startTime < DeployInUnityTimeOrNeedToChangeTurret;
        bool needToSheathe = startTime >= leaveInUnityTime;

        switch ( turretState )
        {
            case TurretStateEnum.Invalid:
                return;

            // Entry records the time and moves on without using any of the slice.
            case TurretStateEnum.Entry:
                timeOfStartTransition = startTime;
                ChangeState ( TurretStateEnum.Loading );
                return;


            // Uses the whole slice while waiting until the module is loaded and has both a
            // particle adder and an instanced turret.
            case TurretStateEnum.Loading:
                if ( Loaded && ParticleAdder != null && InstanciedTurret != null )
                {
                    timeOfStartTransition = -1f;
                    ChangeState ( TurretStateEnum.Sheathed );
                }
                else
                {
                    startTime = endTime;
                }
                return;

            case TurretStateEnum.Sheathed:

                // The switch request is cleared before the new instance is created, so it is
                // applied only once; a null prefab removes the instance.
                if ( WantToSwithTurretPrefab )
                {
                    GameObject prefabToApply = SwithToThisTurretPrefab;
                    ForgetTurretPrefabChange();
                    if ( prefabToApply != null )
                    {
                        SetInstanciedTurret ( Instantiate(prefabToApply) , prefabToApply );
                    }
                    else
                    {
                        SetInstanciedTurret ( null , null );
                    }
                }
                else
                {
                    // Unsheathing starts deploymentDuration before the deploy time, so deploy at
                    // 10 s with a 2 s duration starts unsheathing at 8 s.
                    if ( DeployInUnityTimeOrNeedToChangeTurret < startTime + deploymentDuration )
                    {
                        timeOfStartTransition = startTime;
                        SetAnimatorBool ( animatorPropertyNameUnsheatheId , true );
                        ChangeState ( TurretStateEnum.Unsheathing );
                    }
                    else
                    {
                        startTime = endTime;
                    }
                }
                
                return;

            // Turns toward the idle pose until sheathingAlignementDuration after
            // timeOfStartTransition. It then clears the unsheathe bool, hides weapon effects and
            // enters Sheathing at the moment alignment ended. Turrets that do not aim skip the
            // rotation and sheathe at once.
            case TurretStateEnum.AligningSheathing:

                // World point 100 units along the idle direction, used as the aim target.
                Vector3 direction = transform.TransformPoint(poseDirection * 100);

                var localSheathingAlignementDuration = this.sheathingAlignementDuration;

                if (alignToTarget == false || timeOfStartTransition + localSheathingAlignementDuration < endTime )
                {
                    if ( alignToTarget )
                    {
                        float beginTime = Math.Max ( startTime , timeOfStartTransition + localSheathingAlignementDuration );
                        RotateTowardPosition ( direction , beginTime , startTime , endTime );
                        startTime = Math.Max ( startTime , timeOfStartTransition + localSheathingAlignementDuration );
                    }
                    timeOfStartTransition = startTime;
                    SetAnimatorBool ( animatorPropertyNameUnsheatheId , false );
                    ShowHideWeaponFx ( false );

                    ChangeState ( TurretStateEnum.Sheathing );
                }
                else
                {
                    RotateTowardPosition ( direction , timeOfStartTransition + localSheathingAlignementDuration , startTime , endTime );
                    startTime = endTime;
                }
                return;

            // Waits deploymentDuration for the sheathe animation, then hands the rest of the slice
            // to Sheathed at the moment the wait ended.
            case TurretStateEnum.Sheathing:

                float durationToWaitForArriveIn = deploymentDuration;
                if ( timeOfStartTransition + durationToWaitForArriveIn < endTime )
                {
                    startTime = Math.Max ( startTime , timeOfStartTransition + durationToWaitForArriveIn );

                    timeOfStartTransition = 0;
                    ChangeState ( TurretStateEnum.Sheathed );
                }
                else
                {
                    startTime = endTime;
                }

                return;

            // Waits deploymentDuration for the unsheathe animation. Weapon effects are shown only
            // once the wait is over, then Idle gets the rest of the slice.
            case TurretStateEnum.Unsheathing:

                float durationToWaitForArriveIn1 = deploymentDuration;
                if ( timeOfStartTransition + durationToWaitForArriveIn1 < endTime )
                {
                    startTime = Math.Max ( startTime , timeOfStartTransition + durationToWaitForArriveIn1 );
                    timeOfStartTransition = 0;
                    ShowHideWeaponFx ( true );
                    ChangeState ( TurretStateEnum.Idle );
                }
                else
                {
                    startTime = endTime;
                }

                return;

            // A withdrawn deployment takes priority over orders. The next order is chosen at
            // startTime; when there is none, or the leave time has passed, the whole slice is
            // used.
            case TurretStateEnum.Idle:

                if ( needToPlay )
                {
                    timeOfStartTransition = startTime;
                    ChangeState ( TurretStateEnum.AligningSheathing );
                    return;
                }

                TurretShootOrder nextTurretShootOrder = GetNextTurretShootOrder(startTime);
                if (nextTurretShootOrder == null || needToSheathe)
                {
                    UpdateIdle();
                    startTime = endTime;
                    return;
                }
                else
                {
                    // The chosen order becomes currentShootOrder, and OnEnterAligning resets
                    // shotCount for it.
                    currentShootOrder = nextTurretShootOrder;

                    if (currentShootOrder.PlayAlignmentSound && instanciedTurretAudioData != null)
                    {
                        PostAudioEmitterEvent(instanciedTurretAudioData.AlignmentStart); 
                    }

                    OnEnterAligning();
                    ChangeState(TurretStateEnum.Aligning);
                    return;
                }

            // An order that has ended, was cleared, or is cut short by sheathing or leaving is
            // flushed through LaunchMissingShotDetectedIFN. When the order's start falls inside
            // this slice, the turret aligns up to the start and then picks a firing tier;
            // otherwise it keeps aligning through the slice.
            case TurretStateEnum.Aligning:

                if (currentShootOrder == null || currentShootOrder.EndShootTime < startTime || needToPlay || needToSheathe)
                {
                    LaunchMissingShotDetectedIFN(startTime);
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else if (endTime >= currentShootOrder.StartShootTime)
                {
                    // do some aligning time until shoot
                    if (startTime < currentShootOrder.StartShootTime)
                    {
                        UpdateAligning(ref startTime, currentShootOrder.StartShootTime);
                    }

                    // We want to send some evolve request to align with each muzzle
                    float bulletPerSeconds = muzzleTransforms.Count / 0.95f; // compute max rof

                    // oneshot is a special case, we don't want to play the animation
                    if (currentShootOrder.ShootCount == 0)
                    {
                        // A zero-count order only aims: once the slice passes its end time it is
                        // removed, the alignment-end sound is posted and the state returns to
                        // Idle.
                        if (endTime > currentShootOrder.EndShootTime)
                        {
                            UpdateAligning(ref startTime, currentShootOrder.EndShootTime);
                            RemoveShootOrder(currentShootOrder);
                            currentShootOrder = null;
                            if (instanciedTurretAudioData != null)
                            {
                                PostAudioEmitterEvent(instanciedTurretAudioData.AlignmentEnd); 
                            }
                            ChangeState(TurretStateEnum.Idle);
                        } 
                        else
                        {
                            UpdateAligning(ref startTime, endTime);
                        }
                    }
                    else if (currentShootOrder.GalaxyWeaponDefinition.WeaponType == GalaxyWeaponDefinition.WeaponTypeEnum.Beam)
                    {
                        OnEnterContinuousShooting();
                        ChangeState(TurretStateEnum.ContinuousShooting);

                        return;
                    }
                    else if (currentShootOrder.ShootCount == 1 || useFastOrVeryFastShooting == false)
                    {
                        OnEnterSlowShooting();
                        ChangeState(TurretStateEnum.SlowShooting);

                        return;
                    }
                    else
                    {
                        // Required rate, so 12 shots over 1 s is 12 per second. It is compared
                        // with the muzzle rate (muzzle count / 0.95, so 2 muzzles give about 2.1),
                        // then with the fast and the very fast rates; anything faster fires
                        // continuously. The 0.001 s floor keeps the division finite.
                        float shootDuration = currentShootOrder.EndShootTime - currentShootOrder.StartShootTime;
                        float frequency = currentShootOrder.ShootCount / Math.Max ( 0.001f , shootDuration );

                        // These conditions are ordered for performance if no parameters need to be checked before anyway
                        if (frequency <= bulletPerSeconds)
                        {
                            OnEnterSlowShooting();
                            ChangeState(TurretStateEnum.SlowShooting);
                            return;
                        }
                        else if (frequency <= fastShootFrequency )
                        {
                            OnEnterFastShooting();
                            ChangeState(TurretStateEnum.FastShooting);
                            return;
                        }
                        else if (frequency <= veryFastShootFrequency)
                        {
                            OnEnterVeryFastShooting();
                            ChangeState(TurretStateEnum.VeryFastShooting);
                            return;
                        }
                        else
                        {
                            OnEnterContinuousShooting();
                            ChangeState(TurretStateEnum.ContinuousShooting);
                            return;
                        }
                    }
                }
                else
                {
                    // We align and we update interpolator in case of a new one comes.
                    UpdateAligning(ref startTime, endTime);
                }


                return;

            // Uses the same exit rules as Aligning. An order ending inside the slice fires up to
            // its end, flushes unfired shots, resets the attack triggers and is removed; otherwise
            // shots keep firing through the slice with per-muzzle triggers.
            case TurretStateEnum.SlowShooting:

                if (currentShootOrder == null || currentShootOrder.EndShootTime < startTime || needToPlay || needToSheathe)
                {
                    LaunchMissingShotDetectedIFN(startTime);

                    OnLeaveSlowShooting();
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else if (currentShootOrder.EndShootTime < endTime)
                {
                    UpdateSlowOrContinuousShooting(true , ref startTime, currentShootOrder.EndShootTime);

                    LaunchMissingShotDetectedIFN(startTime);

                    OnLeaveSlowShooting();
                    RemoveShootOrder(currentShootOrder);
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else
                {

                    UpdateSlowOrContinuousShooting(true, ref startTime, endTime);
                }

                return;

            // Like SlowShooting, but shots come from UpdateFastOrVeryFastShooting or from animator
            // events, and leaving clears the fast animator bool.
            case TurretStateEnum.FastShooting:

                if (currentShootOrder == null || currentShootOrder.EndShootTime < startTime || needToPlay || needToSheathe)
                {
                    LaunchMissingShotDetectedIFN(startTime);

                    OnLeaveFastShooting();
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else if (currentShootOrder.EndShootTime < endTime)
                {
                    UpdateFastOrVeryFastShooting(ref startTime, currentShootOrder.EndShootTime);

                    LaunchMissingShotDetectedIFN(startTime);

                    RemoveShootOrder(currentShootOrder);
                    OnLeaveFastShooting();
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else
                {
                    // We can keep fast shoot
                    UpdateFastOrVeryFastShooting(ref startTime, endTime);
                }

                return;

            // Same as FastShooting, with the very fast bool and rate.
            case TurretStateEnum.VeryFastShooting:

                if (currentShootOrder == null || currentShootOrder.EndShootTime < startTime || needToPlay || needToSheathe)
                {
                    LaunchMissingShotDetectedIFN(startTime);

                    OnLeaveVeryFastShooting();
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else if (currentShootOrder.EndShootTime < endTime)
                {
                    UpdateFastOrVeryFastShooting(ref startTime, currentShootOrder.EndShootTime);

                    LaunchMissingShotDetectedIFN(startTime);

                    OnLeaveVeryFastShooting();
                    RemoveShootOrder(currentShootOrder);
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else
                {
                    // We can keep fast shoot
                    UpdateFastOrVeryFastShooting(ref startTime, endTime);
                }

                return;

            // Beams and orders above the very fast rate: shots are emitted from time without
            // attack triggers, and leaving posts the stored stop-firing sound.
            case TurretStateEnum.ContinuousShooting:

                if (currentShootOrder == null || currentShootOrder.EndShootTime < startTime || needToPlay || needToSheathe)
                {
                    LaunchMissingShotDetectedIFN(startTime);

                    OnLeaveContinuousShooting();
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else if (currentShootOrder.EndShootTime < endTime)
                {
                    UpdateSlowOrContinuousShooting(false , ref startTime, currentShootOrder.EndShootTime);

                    LaunchMissingShotDetectedIFN(startTime);

                    OnLeaveContinuousShooting();
                    RemoveShootOrder(currentShootOrder);
                    currentShootOrder = null;
                    ChangeState(TurretStateEnum.Idle);
                    return;
                }
                else
                {
                    // We can keep fast shoot
                    UpdateSlowOrContinuousShooting(false , ref startTime, endTime);
                }

                return;
        }
    }

    /// <summary>
    /// Only stores the new state; StateMachineStep calls the enter and leave hooks itself before
    /// calling this. The stored time feeds the duration shown in the Verbose log.
    /// </summary>
    private void ChangeState(TurretStateEnum newState)
    {
        float currentUnityTime = CurrentTime();
        if (Verbose)
        {
            float deltaTiletransition = currentUnityTime - debugUnityTimeTransitionChange;
            Diagnostics.Log("[Turret] {0} > {1}. State duration ({2}) [{3}]", turretState, newState, deltaTiletransition, name);
        }
        debugUnityTimeTransitionChange = currentUnityTime;
        turretState = newState;
    }

    /// <summary>
    /// Spreads ShootCount shots evenly over the order length minus 0.025 s and emits every unfired
    /// shot scheduled at or before endTime. Five shots over 1.025 s are 0.2 s apart, so a slice
    /// ending 0.45 s after the start fires indexes up to 2. sendTrigger also fires each muzzle's
    /// attack trigger.
    /// </summary>
    private void UpdateSlowOrContinuousShooting ( bool sendTrigger , ref float startTime , float endTime )
    {
        float duration = endTime - startTime;
        TurretShootOrder nextTurretShootOrderLocal = currentShootOrder;
        if ( alignToTarget  )
        {
            RotateTowardTarget ( nextTurretShootOrderLocal, startTime , endTime );
        }

        {
            // we need to compute start and end shoot time when
            // we are in useful interval
            if ( ( startTime <= nextTurretShootOrderLocal.EndShootTime ) && ( endTime >= nextTurretShootOrderLocal.StartShootTime ) )
            {
                // Block duration
                // Fireflow are fixed, the slow muzzle can be slower than the fastest rate of fire
                // When we cannot shoot anymore we need to shoot immediatly. 
                float updatedShootDuration = Math.Max ( 0f , nextTurretShootOrderLocal.EndShootTime - nextTurretShootOrderLocal.StartShootTime - 0.025f) / Math.Max ( 1 , nextTurretShootOrderLocal.ShootCount );

                int localStartShootCount = shotCount;
                int localEndShootCount = -1;
                if ( updatedShootDuration > 0f )
                {
                    float unityTimeInUpdatedShootDuration = endTime - nextTurretShootOrderLocal.StartShootTime;
                    localEndShootCount = Math.Min(nextTurretShootOrderLocal.ShootCount - 1, (int)Math.Floor((double)( unityTimeInUpdatedShootDuration / updatedShootDuration )));
                }
                else
                {
                    // Zero spacing, for an order no longer than 0.025 s, fires every remaining
                    // shot at once.
                    localEndShootCount = nextTurretShootOrderLocal.ShootCount - 1;
                }

                // The target collider is looked up only when at least one shot will fire.
                int hxFxColliderTargetIndex = 0;
                if (localEndShootCount >= localStartShootCount)
                {
                    hxFxColliderTargetIndex = nextTurretShootOrderLocal.Target.HxFxColliderIndex();
                }
                // Per-shot duration passed to CreateParticle, at least 0.01 s; for beams it
                // becomes the particle lifetime.
                float computedShootDuration = Math.Max ( 0.01f , updatedShootDuration );

                for ( int i = localStartShootCount ; i <= localEndShootCount ; i++ )
                {
                    float shootTime = nextTurretShootOrderLocal.StartShootTime + i * updatedShootDuration ;
                    Vector3 targetPosition = PredictedPosition ( nextTurretShootOrderLocal , shootTime );
                    // Age of the particle at endTime, capped at the slice length; a shot due 0.05
                    // s before endTime in a 0.02 s slice gets 0.02 s.
                    float deltaUnityTimeToCreateParticle = Math.Min(duration, Math.Max(0f, endTime - shootTime));
                    float nextImpactTime = GetNextImpactTime(nextTurretShootOrderLocal, shootTime);
                    float healthProportionToGetDestroyed = GetHealthProportionToGetDestroyed(i, nextTurretShootOrderLocal.InSalvoTurretIndex, nextTurretShootOrderLocal.ShootCount, nextTurretShootOrderLocal.SalvoTotalShootCount);
                    CreateParticle ( targetPosition, nextImpactTime - shootTime , currentMuzzleIndex, deltaUnityTimeToCreateParticle, nextTurretShootOrderLocal.GalaxyWeaponDefinition , hxFxColliderTargetIndex , computedShootDuration , nextTurretShootOrderLocal.Flags , nextTurretShootOrderLocal.SalvoId, healthProportionToGetDestroyed);
                    ++shotCount;
                    PostAudioEmitterEvent(nextTurretShootOrderLocal.GalaxyWeaponDefinition.FireAudioMaterial);

                    // send a trigger to excute animator transition if animator exist and it is Fast or VeryFast state
                    if ( turretAnimator != null && sendTrigger)
                    {
                        // Relies on attackTriggerIds having the same indexes as muzzleTransforms.
                        turretAnimator.SetTrigger(attackTriggerIds[currentMuzzleIndex]);
                    }

                    // Round robin, so with 3 muzzles the order is 0, 1, 2, 0.
                    currentMuzzleIndex = ( currentMuzzleIndex + 1 ) % muzzleTransforms.Count;
                }
            }
        }

        // The whole slice is always used here.
        startTime = endTime;
    }

    /// <summary>
    /// Called when an order ends or is dropped. If fewer than ShootCount shots were emitted, it
    /// warns and fires the rest at once, each stamped with the order's start time and the current
    /// frame delta; if more were emitted, it only warns.
    /// </summary>
    private void LaunchMissingShotDetectedIFN ( float currentTime )
    {
        if ( currentShootOrder == null || shotCount == currentShootOrder.ShootCount)
        {
            return;
        }

        if (shotCount > Math.Max(0, currentShootOrder.ShootCount ))
        {
            // we have shoot too many time, we do nothing it is normally the expected behaviour because of mecanim delay loop    
            {
                Diagnostics.LogWarning("[Turret] In {0}, there is something wrong happend. Too many shot [{1}/{2}] has beend launched for any reason. ShootOrder = {3}", name, currentShootOrder.ShootCount - shotCount, currentShootOrder.ShootCount, currentShootOrder.ToString());
                return;
            }
        }
        if (shotCount < currentShootOrder.ShootCount)
        {
            Diagnostics.LogWarning("[Turret] In {0}, there is something wrong happend. Some shot [{1}/{2}] were not launched for any reason. ShootOrder = {3}", name, currentShootOrder.ShootCount - shotCount, currentShootOrder.ShootCount, currentShootOrder.ToString());
        }

        TurretShootOrder nextTurretShootOrderLocal = currentShootOrder;
        float updatedShootDuration = 0f;

        int localStartShootCount = shotCount;
        int localEndShootCount = nextTurretShootOrderLocal.ShootCount -1;

        int hxFxColliderTargetIndex = 0;
        if (localEndShootCount >= localStartShootCount)
        {
            hxFxColliderTargetIndex = nextTurretShootOrderLocal.Target.HxFxColliderIndex();
        }
        // Shots fired by this catch-up get the minimum per-shot duration of 0.01 s.
        float computedShootDuration = Math.Max ( 0.01f , updatedShootDuration );

        for ( int i = localStartShootCount ; i <= localEndShootCount ; i++ )
        {
            float shootTime = nextTurretShootOrderLocal.StartShootTime + i * updatedShootDuration ;

            Vector3 targetPosition = PredictedPosition ( nextTurretShootOrderLocal , shootTime );
            float deltaUnityTimeToCreateParticle = CurrentDeltaTime();

            float nextImpactTime = GetNextImpactTime(nextTurretShootOrderLocal, shootTime);
            float healthProportionToGetDestroyed = GetHealthProportionToGetDestroyed(i, nextTurretShootOrderLocal.InSalvoTurretIndex, nextTurretShootOrderLocal.ShootCount, nextTurretShootOrderLocal.SalvoTotalShootCount);

            CreateParticle ( targetPosition, nextImpactTime - shootTime , currentMuzzleIndex, deltaUnityTimeToCreateParticle, nextTurretShootOrderLocal.GalaxyWeaponDefinition , hxFxColliderTargetIndex , computedShootDuration , nextTurretShootOrderLocal.Flags , nextTurretShootOrderLocal.SalvoId, healthProportionToGetDestroyed);
            ++shotCount;
            PostAudioEmitterEvent(nextTurretShootOrderLocal.GalaxyWeaponDefinition.FireAudioMaterial);
            currentMuzzleIndex = ( currentMuzzleIndex + 1 ) % muzzleTransforms.Count;
        }
    }

    private void UpdateIdle ( )
    {
    }

    /// <summary>
    /// Aims over the slice unless the turret does not aim, and moves the caller's time to endTime
    /// through the ref parameter.
    /// </summary>
    private void UpdateAligning(ref float currentTime , float endTime)
    {
        TurretShootOrder nextTurretShootOrderLocal = currentShootOrder;
        if ( alignToTarget )
        {
            RotateTowardTarget ( nextTurretShootOrderLocal , currentTime , endTime );
        }
        
        currentTime = endTime;
    }

    /// <summary>
    /// Shot counting starts again for each order; every enter hook repeats this reset.
    /// </summary>
    private void OnEnterAligning ( )
    {
        shotCount = 0;
    }

    private void OnEnterSlowShooting ( )
    {
        shotCount = 0;
    }

    /// <summary>
    /// Resets every per-muzzle attack trigger, so a trigger set late in the order is not left
    /// pending for the next one.
    /// </summary>
    private void OnLeaveSlowShooting ( )
    {
        if ( turretAnimator != null )
        {
            for ( int i = 0 ; i < attackTriggerIds.Count ; i++ )
            {
                turretAnimator.ResetTrigger ( attackTriggerIds [ i ] );
            }
        }
    }

    private void OnEnterFastShooting ( )
    {
        shotCount = 0;
        SetAnimatorBool ( animatorPropertyNameAttackFastId , true );
    }

    private void OnLeaveFastShooting ( )
    {
        SetAnimatorBool ( animatorPropertyNameAttackFastId , false );
    }

    private void OnEnterVeryFastShooting ( )
    {
        shotCount = 0;
        SetAnimatorBool ( animatorPropertyNameAttackVeryFastId , true );
    }

    private void OnLeaveVeryFastShooting ( )
    {
        SetAnimatorBool ( animatorPropertyNameAttackVeryFastId , false );
    }

    /// <summary>
    /// Stores the weapon's stop sound so that OnLeaveContinuousShooting or Unload can post it once.
    /// </summary>
    private void OnEnterContinuousShooting ( )
    {
        if ( currentShootOrder != null )
        {
            PostAudioEmitterEvent ( currentShootOrder.GalaxyWeaponDefinition.StartFiringAudioMaterial );
            stopContinuousFiringAudioMaterial = currentShootOrder.GalaxyWeaponDefinition.StopFiringAudioMaterial;
        }
        shotCount = 0;
        SetAnimatorBool ( animatorPropertyNameAttackConstantId , true );
    }

    private void OnLeaveContinuousShooting ( )
    {
        if(stopContinuousFiringAudioMaterial != null)
        {
            PostAudioEmitterEvent(stopContinuousFiringAudioMaterial);
            stopContinuousFiringAudioMaterial = null;
        }
        SetAnimatorBool ( animatorPropertyNameAttackConstantId , false );
    }

    // The turret prefab may have no Animator.
    private void SetAnimatorBool ( int id , bool value )
    {
        if ( turretAnimator != null )
        {
            turretAnimator.SetBool ( id , value );
        }
    }

    /// <summary>
    /// Aims over the slice. Shots are emitted here only when the configuration turns off animator
    /// shot events; otherwise MEventShot fires them. Spacing follows the tier rate, at least one
    /// shot per second, and counting starts after the configured delay: at 10 per second with a 0.2
    /// s delay, index 0 is released once the slice reaches 0.2 s past the order's start.
    /// </summary>
    private void UpdateFastOrVeryFastShooting ( ref float startTime , float endTime )
    {
        TurretShootOrder nextTurretShootOrderLocal = currentShootOrder;
        if (alignToTarget)
        {
            RotateTowardTarget( nextTurretShootOrderLocal , startTime , endTime );
        }

        if ( noEventInFastOrVeryFastShooting )
        {
            // we need to compute start and end shoot time when
            float singleImpactDuration = Math.Min(CurrentDeltaTime(), endTime - startTime);
            // Shot spacing is the inverse of the tier rate; the floor of 1 caps it at one second.
            float unityShootPerSecond = Math.Max ( 1 , turretState == TurretStateEnum.FastShooting ? fastShootFrequency : veryFastShootFrequency );
            float updatedShootDuration = 1 / unityShootPerSecond;

            int localStartShootCount = shotCount;
            int localEndShootCount = -1;
            if ( updatedShootDuration > 0f )
            {
                // delay between start and first shot
                float unityTimeInUpdatedShootDuration = endTime - nextTurretShootOrderLocal.StartShootTime - delayBetweenStartFastOrVeryFastShootAndFirstShot;
                // The delay only shifts how many shots are due; shootTime below still counts from
                // StartShootTime.
                localEndShootCount = Math.Min(nextTurretShootOrderLocal.ShootCount - 1, (int)Math.Floor((double)( unityTimeInUpdatedShootDuration / updatedShootDuration )));
            }
            else // kind of shutdown
            {
                localEndShootCount = nextTurretShootOrderLocal.ShootCount - 1;
            }

            int hxFxColliderTargetIndex = 0;
            if (localEndShootCount >= localStartShootCount)
            {
                hxFxColliderTargetIndex = nextTurretShootOrderLocal.Target.HxFxColliderIndex();
            }
            float computedImpactDuration = Math.Max ( 0.01f , updatedShootDuration );

            for ( int i = localStartShootCount ; i <= localEndShootCount ; i++ )
            {
                float shootTime = nextTurretShootOrderLocal.StartShootTime + i * updatedShootDuration ;
                Vector3 targetPosition = PredictedPosition ( nextTurretShootOrderLocal , shootTime );
                float deltaUnityTimeToCreateParticle = Math.Min(singleImpactDuration, Math.Max(0f, endTime - shootTime));

                float nextImpactTime = GetNextImpactTime(nextTurretShootOrderLocal, shootTime);
                float healthProportionToGetDestroyed = GetHealthProportionToGetDestroyed(i, nextTurretShootOrderLocal.InSalvoTurretIndex, nextTurretShootOrderLocal.ShootCount, nextTurretShootOrderLocal.SalvoTotalShootCount);
                CreateParticle ( targetPosition, nextImpactTime - shootTime , currentMuzzleIndex, deltaUnityTimeToCreateParticle, nextTurretShootOrderLocal.GalaxyWeaponDefinition , hxFxColliderTargetIndex , computedImpactDuration , nextTurretShootOrderLocal.Flags, nextTurretShootOrderLocal.SalvoId, healthProportionToGetDestroyed);
                ++shotCount;

                // Clearing the tier bool when the last shot fires lets the animation stop before
                // the order's end time.
                if ( shotCount == nextTurretShootOrderLocal.ShootCount )
                {
                    if ( turretState == TurretStateEnum.FastShooting )
                    {
                        SetAnimatorBool ( animatorPropertyNameAttackFastId , false );
                    }
                    if ( turretState == TurretStateEnum.VeryFastShooting )
                    {
                        SetAnimatorBool ( animatorPropertyNameAttackVeryFastId , false );
                    }
                }
                PostAudioEmitterEvent(currentShootOrder.GalaxyWeaponDefinition.FireAudioMaterial);
                currentMuzzleIndex = ( currentMuzzleIndex + 1 ) % muzzleTransforms.Count;
            }
        }

        startTime = endTime;
    }

    /// <summary>
    /// Shot triggered by an animator event. It uses the muzzle index sent by the event, aims at the
    /// target's predicted position now, and passes the order's average spacing as the shot
    /// duration. Events after the last shot are ignored; a muzzle index out of range is logged and
    /// replaced by 0.
    /// </summary>
    private void OnEventShoot ( int muzzleIndex )
    {
        if ( currentShootOrder == null || shotCount >= currentShootOrder.ShootCount )
        {
            // soit on a fini la rafale
            // soit mecanim a une latence et ici on a déjà changé de shootingOrder
            return;
        }

        if ( muzzleIndex >= muzzleTransforms.Count )
        {
            Diagnostics.LogError ( "[Turret] In {0} an mecanim event told me to shot with muzzleIndex {1} but there is only {2} cannon" , name , muzzleIndex , muzzleTransforms.Count);
            muzzleIndex = 0;
        }

        TurretShootOrder nextTurretShootOrderLocal = currentShootOrder;
        float unityTime = CurrentTime();

        // Average spacing: a 1 s order of 4 shots gives 0.25 s.
        float updatedShootDuration = ( nextTurretShootOrderLocal.EndShootTime - nextTurretShootOrderLocal.StartShootTime ) / nextTurretShootOrderLocal.ShootCount;
        Vector3 targetPosition = PredictedPosition ( nextTurretShootOrderLocal , unityTime );

        int hxFxColliderTargetIndex = nextTurretShootOrderLocal.Target.HxFxColliderIndex();
        float nextImpactTime = GetNextImpactTime(nextTurretShootOrderLocal, unityTime);
        float deltaUnityTimeToCreateParticle = CurrentDeltaTime();
        float healthProportionToGetDestroyed = GetHealthProportionToGetDestroyed(shotCount, nextTurretShootOrderLocal.InSalvoTurretIndex, nextTurretShootOrderLocal.ShootCount, nextTurretShootOrderLocal.SalvoTotalShootCount);

        CreateParticle (targetPosition, nextImpactTime - unityTime, muzzleIndex, deltaUnityTimeToCreateParticle, nextTurretShootOrderLocal.GalaxyWeaponDefinition , hxFxColliderTargetIndex , updatedShootDuration , nextTurretShootOrderLocal.Flags , nextTurretShootOrderLocal.SalvoId, healthProportionToGetDestroyed);
        PostAudioEmitterEvent(nextTurretShootOrderLocal.GalaxyWeaponDefinition.FireAudioMaterial);

        ++shotCount;

        if ( shotCount >= nextTurretShootOrderLocal.ShootCount )
        {
            if ( turretState == TurretStateEnum.FastShooting )
            {
                SetAnimatorBool ( animatorPropertyNameAttackFastId , false );
            }
            if ( turretState == TurretStateEnum.VeryFastShooting )
            {
                SetAnimatorBool ( animatorPropertyNameAttackVeryFastId , false );
            }
        }

    }

    /// <summary>
    /// Returns a value that falls from near 1 toward 0 across the whole salvo; later shots of this
    /// turret and turrets with higher indexes get smaller values. With shotCount 4 and
    /// totalShotCount 8 (two turrets), shot 0 of turret 0 gives 0.75 + 0.125 = 0.875, and shot 3 of
    /// turret 1 gives 0.
    /// </summary>
    private float GetHealthProportionToGetDestroyed(int shotIndex, int turretIndex, int shotCount, int totalShotCount)
    {
        // Beware of special case when shotCount != totalShotCount

        // totalShotCount = shotCount * turretInWeapon
        float turretInWeapon = totalShotCount / shotCount;

        // first shot that kill the guy should appear after all shot (currentShotIndex maximal)
        // it would more sense if it belongs to the first salvo and not the last ones
        return (shotCount - 1 - shotIndex) / (float)shotCount + (turretInWeapon - 1f - turretIndex) / (totalShotCount);
    }

    private MaterialPropertyBlock GetOrCreateMaterialPropertyBlock ( )
    {
        if ( rendererMaterialPropertyBlock == null )
        {
            rendererMaterialPropertyBlock = new MaterialPropertyBlock ( );
        }
        return rendererMaterialPropertyBlock;
    }

    /// <summary>
    /// Applies the shared block to every renderer; does nothing before a turret is bound.
    /// </summary>
    private void ApplyMaterialPropertyBlockToRenderers ( )
    {
        if ( turretRenderers != null )
        {
            for ( int i = 0 ; i < turretRenderers.Length ; i++ )
            {
                turretRenderers [ i ].SetPropertyBlock ( rendererMaterialPropertyBlock );
            }
        }
    }

    /// <summary>
    /// Builds one projectile particle and hands it to ParticleAdder. Turrets that do not aim fire
    /// along the muzzle's converted up axis, beams and missiles along its converted forward axis,
    /// and everything else straight at shootPosition. Beams use the distance plus
    /// BeamAdditionalLength, at least ProjectileMinRange, as speed, and the per-shot duration, at
    /// least MinimalBeamShotDuration, as lifetime.
    /// </summary>
    private void CreateParticle ( Vector3 shootPosition , float flyDuration, int muzzleIndex , float evolveTime, GalaxyWeaponDefinition galaxyWeaponDefinition, int hxFxColliderTargetIndex , float oneShootDuration , int turretShootOrderFlags, int salvoIndex, float healthProportionToGetDestroyed)
    {
        Vector3 particleDirection = Vector3.zero;
        if (!alignToTarget)
        {
            // for missile , the shooting particle axis align with the turret bone axis but in local cos the turret model dons't align with it's parent
            Vector3 localConventionMissileDirection = conventionGunBonePose * Vector3.up;
            particleDirection = muzzleTransforms[muzzleIndex].TransformVector(localConventionMissileDirection).normalized;
        }
        else if (galaxyWeaponDefinition.WeaponType == GalaxyWeaponDefinition.WeaponTypeEnum.Beam  ||
            galaxyWeaponDefinition.WeaponType == GalaxyWeaponDefinition.WeaponTypeEnum.Missile )
        {
            // we don't need to predict shoot position, the beam shooting particle always go forward local z cos it's a beam
            // the normal beam act like a sphere but nadj new beam has a direction
            // exact same problem than with the missile, so the two first condition could be merged/

            // the shooting particle axis align with the turret bone axis but in local cos the turret model dons't align with its parent

            Vector3 localConventionBeamDirection = conventionGunBonePose * Vector3.forward;
            particleDirection = muzzleTransforms[muzzleIndex].TransformVector(localConventionBeamDirection).normalized;
        }
        else
        {
            // Shoot in the general direction

            particleDirection = ( shootPosition - muzzleTransforms [ muzzleIndex ].position ).normalized;
        }

        // Compute Up according to (direction totaly random) the target to place a usefull framework to normal
        Vector3 right = Vector3.Cross ( particleDirection , this.transform.up );
        // Falls back to world up, then world x, when the direction is nearly parallel to the
        // reference, so the cross product does not shrink to zero.
        if ( right.sqrMagnitude < 0.001f )
        {
            right = Vector3.Cross ( particleDirection , new Vector3 ( 0f , 1f , 0f ) );
            if ( right.sqrMagnitude < 0.001f )
            {
                right = Vector3.Cross ( particleDirection , new Vector3 ( 1f , 0f , 0f ) );
            }
        }
        right.Normalize ( );
        Vector3 particleUp = Vector3.Cross ( right , particleDirection ).normalized;

        HxFxEvolverMaterial evolver = galaxyWeaponDefinition.ProjectileMaterial;

        // A shot with no evolver material, or with a material that has no evolver bound, is
        // dropped after logging; callers still count it as fired.
        if(evolver == null)
        {
            Diagnostics.LogError("[Turret] In {0}, a turret shot with no evolver material", name);
            return;
        }

        if ( evolver.Evolver == null )
        {
            Diagnostics.LogError ( "[Turret] In {0}, a turret shot with a material {1} with no evolver bound." , name , evolver.name );
            return;
        }

        Vector3 projectileOriginPosition = muzzleTransforms [ muzzleIndex ].position;

        float minDistance = (shootPosition - projectileOriginPosition).magnitude;
        // Speed covers the muzzle-to-target distance in the flight time, so 50 units in 0.5 s
        // gives 100 units per second with a lifetime of 0.505. Without a positive flight time, the
        // weapon's own speed is used.
        float projectileSpeed = flyDuration > 0f ? minDistance / flyDuration : galaxyWeaponDefinition.ProjectileSpeed;
        float projectileDurationMultiplier = flyDuration * 1.01f;

        if (galaxyWeaponDefinition.WeaponType == GalaxyWeaponDefinition.WeaponTypeEnum.Beam)
        {
            float distance = (shootPosition - muzzleTransforms [ muzzleIndex ].position).magnitude;
            projectileSpeed = Math.Max (distance + galaxyWeaponDefinition.BeamAdditionalLength , galaxyWeaponDefinition.ProjectileMinRange);
            projectileDurationMultiplier = oneShootDuration;

            if (projectileDurationMultiplier < TurretShootOrder.MinimalBeamShotDuration)
            {
                projectileDurationMultiplier = TurretShootOrder.MinimalBeamShotDuration;
            }
        }

        // Packs two 16-bit values into the colour: the salvo id's low and high bytes into r and g,
        // and the health proportion scaled to 0..65535 into b and a. Salvo 300 gives r 44 and g 1;
        // health 0.5 gives 32767, so b 255 and a 127.
        int redMask = 255;
        int greenMask = 255 << 8;
        float scale16BitsResolution = 0x0000FFFF;
        int healthOnTwoBytes = Math.Max(0, Math.Min(0x0000FFFF, (int)(healthProportionToGetDestroyed * scale16BitsResolution)));

        Color32 packedColor32 = new Color32((byte) (salvoIndex & redMask), (byte) ((salvoIndex & greenMask) >> 8), (byte) (healthOnTwoBytes & redMask), (byte) ((healthOnTwoBytes & greenMask) >> 8));
        Color packedColor = packedColor32; // scale from [0..255] to [0.0f..1.0f]
        HxShurikenNewParticle particle = HxShurikenNewParticle.CreateDefaultHxShurikenNewParticle();
        particle.Direction = particleDirection;
        particle.Pos = projectileOriginPosition;
        particle.Up = particleUp;
        particle.Speed = projectileSpeed;
        particle.LifetimeMultiplier = projectileDurationMultiplier;
        particle.Color = new Vector4(packedColor.r, packedColor.g, packedColor.b, packedColor.a);
        particle.EvolverMaterialIndex = evolver.Index;
        particle.UniqueId = ParticleAdder.GetNewParticleUniqueId();
        particle.TargetId = hxFxColliderTargetIndex;

        // Each shoot-order flag maps onto one particle flag.
        particle.Flag = 0
                     | ((turretShootOrderFlags & TurretShootOrder.FlagIgnoreShield) != 0 ? HxShurikenNewParticle.IgnoreShieldParticleFlag : 0)
                     | ((turretShootOrderFlags & TurretShootOrder.FlagStoppedByShield) != 0 ? HxShurikenNewParticle.StoppedByShieldParticleFlag : 0)
                     | ((turretShootOrderFlags & TurretShootOrder.FlagMissTarget) != 0 ? HxShurikenNewParticle.MissTargetParticleFlag : 0)
            ;

        // With a muzzle collider, the position and axes are converted into the collider's local
        // space, CentroidId takes the collider's parameter index, and the particle is marked
        // local; otherwise CentroidId is 0 and world space is kept.
        if (muzzleColliders[muzzleIndex] != null )
        {
            particle.CentroidId = muzzleColliders[muzzleIndex].ParameterIndex;
            particle.Pos = muzzleColliders[muzzleIndex].transform.worldToLocalMatrix.MultiplyPoint(particle.Pos);
            particle.Direction = muzzleColliders[muzzleIndex].transform.worldToLocalMatrix.MultiplyVector(particle.Direction).normalized; 
            particle.Up = muzzleColliders[muzzleIndex].transform.worldToLocalMatrix.MultiplyVector(particle.Up).normalized;

            particle.Flag |= HxShurikenNewParticle.LocalParticleFlag;
        }
        else
        {
            particle.CentroidId = 0;
        }

        ParticleAdder.AddParticle ( particle , evolveTime, evolver.Evolver);
    }

    /// <summary>
    /// Rebuilds the muzzle, collider and trigger caches from a full scan of the instance. It drops
    /// empty muzzle slots while keeping the three lists at matching indexes, and marks the skeleton
    /// invalid when the azimuth bone, the elevation bone or all muzzles are missing.
    /// </summary>
    private void BindToSkeleton ( GameObject instanciedTurret )
    {
        if ( muzzleTransforms == null )
        {
            muzzleTransforms = new List<Transform> ( );
        }
        else
        {
            muzzleTransforms.Clear();
        }

        if (muzzleColliders == null )
        {
            muzzleColliders = new List<HxFxCollider>();
        }
        else
        {
            muzzleColliders.Clear();
        }

        // RecursiveBinding to muzzle and azimuth elevation
        RecursiveBindToSkeleton ( instanciedTurret.transform );

        if ( azimuthTransform == null )
        {
            string asString = CurrentTurretPrefab != null ? CurrentTurretPrefab.name : "null";
            Diagnostics.LogError ( "[Turret] In object {0} unable to find a child of name [{1}] (prefab = {2})" , gameObject.name , azimuthBoneName , asString );
        }

        if ( elevationTransform == null )
        {
            string asString = CurrentTurretPrefab != null ? CurrentTurretPrefab.name : "null";
            Diagnostics.LogError ( "[Turret] In object {0} unable to find a child of name [{1}] (prefab = {2})" , gameObject.name , elevationBoneName , asString );
        }

        if (attackTriggerIds == null)
        {
            attackTriggerIds = new List<int>();
        }

        attackTriggerIds.Clear();

        // cache int attackTrigger used for setting parameter in the future
        for (int i = 0; i < muzzleTransforms.Count; i++)
        {
            // One trigger per slot, hashed before empty slots are removed, so each trigger keeps
            // its bone's number. With only CanonEx00 and CanonEx02, slot 1 is removed and list
            // index 1 then uses TriggerAttack02.
            attackTriggerIds.Add(Animator.StringToHash (string.Format ("{0}{1}" , TriggerAttackFormat , i.ToString ("00") )));
        }

        // Remove invalid transform to avoid raising errors if the mecanim do something stupid
        for ( int i = 0 ; i < muzzleTransforms.Count ; i++ )
        {
            // Gaps appear when suffixes are skipped. The index steps back after each removal so
            // the element that moved into that index is checked too.
            if ( muzzleTransforms [ i ] == null )
            {
                muzzleTransforms.RemoveAt ( i );
                muzzleColliders.RemoveAt(i);
                attackTriggerIds.RemoveAt(i);	
                i -- ;
            }
        }

        bool hasErrorWithoutCanon = muzzleTransforms.Count == 0;
        invalidSkeleton = azimuthTransform == null || elevationTransform == null || hasErrorWithoutCanon;
    }

    /// <summary>
    /// Depth-first walk over the whole hierarchy; a later bone with the same name replaces an
    /// earlier match. Muzzle slots are padded with nulls up to their index, and a muzzle bone
    /// without an HxFxCollider gets one set to this module's renderer context.
    /// </summary>
    private void RecursiveBindToSkeleton ( Transform recursiveTransform )
    {
        if ( recursiveTransform.name == azimuthBoneName)
        {
            azimuthTransform = recursiveTransform;
        }

        if ( recursiveTransform.name == elevationBoneName )
        {
            elevationTransform = recursiveTransform;
        }

        if (recursiveTransform.name.StartsWith ( muzzleBoneFormat))
        {
            // The suffix must match exactly, so CanonEx1 is not a muzzle, and neither is any index
            // above MaxCannonCount.
            for (int i = 0; i <= MaxCannonCount; i++)
            {
                if (recursiveTransform.name == string.Format("{0}{1}", muzzleBoneFormat, i.ToString("00")))
                {
                    while (muzzleTransforms.Count <= i)
                    {
                        muzzleTransforms.Add(null);
                    }
                    while (muzzleColliders.Count <= i)
                    {
                        muzzleColliders.Add(null);
                    }
                    muzzleTransforms[i] = recursiveTransform;
                    var component = recursiveTransform.GetComponent<HxFxCollider>();
                    if(component == null )
                    {
                        component = recursiveTransform.gameObject.AddComponent<HxFxCollider>();
                        component.SetRendererContextIndex(RendererContextIndex);
                    }
                    muzzleColliders[i] = component;
                }
            }
        }

        int childCount = recursiveTransform.childCount;
        for ( int i = 0 ; i < childCount ; i++ )
        {
            Transform childTransform = recursiveTransform.GetChild(i);
            RecursiveBindToSkeleton ( childTransform );
        }
    }

    /// <summary>
    /// Turret types other than these two leave both flags as they were.
    /// </summary>
    private void UpdateTurretBehaviourFlagsAccordingToTurretType()
    {
        switch(turretConfigurationType)
        {
            case GalaxyTurretConfiguration.TurretTypeEnum.Default:
                alignToTarget = true;
                useFastOrVeryFastShooting = true;
                break;
            case GalaxyTurretConfiguration.TurretTypeEnum.MissileWithoutAnimation:
                alignToTarget = false;
                useFastOrVeryFastShooting = false;
                break;
        }
    }

    /// <summary>
    /// Switches only the particle shooters tagged as weapon, searched among all children including
    /// inactive ones, and only when the requested value differs from weaponFxVisible.
    /// </summary>
    private void ShowHideWeaponFx ( bool show )
    {
        int newValue = show ? 1 : 0;
        if ( weaponFxVisible != newValue ) // only send message when changing state for performance uggly but true
        {
            weaponFxVisible =  newValue ;
            HxFxParticleShooter [] fxShooters = transform.GetComponentsInChildren<HxFxParticleShooter> ( true );
            if ( fxShooters != null )
            {
                string weaponTagName = HxFxParticleShooter.PredefinedTagName.Weapon.ToString();
                for ( int i = 0 ; i < fxShooters.Length ; i++ )
                {
                    if ( fxShooters[i].ContainsTag ( weaponTagName ) )
                    {
                        fxShooters [ i ].On = show;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Maps TurretType to a LOD context by exact string match; any other value falls back to
    /// MediumVeryVisibleTurret.
    /// </summary>
    private LodContextIndex AutoComputeLodBehaviour()
    {
        if(TurretType == "Small")
        {
            return LodContextIndex.SmallTurret;
        }
        if(TurretType == "SmallSide")
        {
            return LodContextIndex.SmallLessVisibleTurret;
        }
        if(TurretType == "Medium")
        {
            return LodContextIndex.MediumTurret;
        }
        if(TurretType == "MediumSide")
        {
            return LodContextIndex.MediumLessVisibleTurret;
        }
        return LodContextIndex.MediumVeryVisibleTurret;
    }

    /// <summary>
    /// Builds a grandparent/parent/name path for log messages.
    /// </summary>
    private string DebugNameForLog()
    {
        return transform.parent.parent.name + "/" + transform.parent.name + "/" + name;
    }
}
