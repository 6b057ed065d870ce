/*
 * Drives one pooled ground-battle unit through its approach, attack and hit phases. Init mirrors,
 * colours and configures the unit, then registers it with GroundBattleViewer. Approach, Attack and
 * Hit each start a coroutine whose timing is a random fraction of the phase length given by the
 * caller. DoHit ends the unit's part in the battle: it stops every coroutine and unregisters the
 * unit. OnDeathAnimEnd then returns the object to the pool, so Init must run again on reuse.
 * Animation events only set flags, and LateUpdate acts on those flags once per frame.
 */
using UnityEngine;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;

public class GroundBattleUnit : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances and never reset, so each unit name gets a unique suffix for the
    /// whole session.
    /// </summary>
    private static int nextUnitIndex = 1;

    /// <summary>
    /// The delay and early-end ranges are fractions of the duration passed to Approach, Attack or
    /// Hit, not seconds.
    /// </summary>
    [HeaderAttribute("Approach")]
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float approachDelayMax;
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float approachDelayMin;
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float approachEarlyEndMax;
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float approachEarlyEndMin;

    [SerializeField]
    [RangeAttribute(0, 1)]
    private float attackDelayMax;
    [HeaderAttribute("Attack")]
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float attackDelayMin;
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float attackEarlyEndMax;
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float attackEarlyEndMin;
    [SerializeField]
    private float attackSpeedModifierMax;
    [SerializeField]
    private float attackSpeedModifierMin;

    [HeaderAttribute("Hit")]
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float hitDelayMin;
    [SerializeField]
    [RangeAttribute(0, 1)]
    private float hitDelayMax;

    [SerializeField]
    private float idleSpeedModifierMax;
    [HeaderAttribute("Idle")]
    [SerializeField]
    private float idleSpeedModifierMin;

    [SerializeField]
    private Transform impactSlot;

    [SerializeField]
    private Light muzzleFlashLight;

    [HeaderAttribute("Visual")]
    [SerializeField]
    private SpriteRenderer[] unitColorSpriteRenderers;
    [SerializeField]
    private SpriteRenderer[] socleColorSpriteRenderers;
    [SerializeField]
    private Transform[] positionnedTfms;
    [SerializeField]
    private LineRenderer altitudeLine;
    [SerializeField]
    private float altitudeLineStartAlpha;
    [SerializeField]
    private float altitudeLineEndAlpha;
    [SerializeField]
    private Transform socle;
    [SerializeField]
    private Transform[] xFlippedTfms;

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// World-space X range where the approach ends, shifted by the same offset as the unit in Init.
    /// </summary>
    private float attackZoneXMin;
    private float attackZoneXMax;

    /// <summary>
    /// Last frame's position, used by LateUpdate to get the per-frame movement sent to the
    /// animator.
    /// </summary>
    private Vector3 previousPosition;
    private AudioEmitter audioEmitter;

    /// <summary>
    /// Set by animation events and consumed in LateUpdate, so several events in one frame give one
    /// impact, and the last audio material set wins.
    /// </summary>
    private bool instantiateImpact;
    private AudioMaterial audioMaterialToPlay;

    private IGameObjectPoolService cachedGameObjectPoolManager;
    private IAudioService cachedAudioManager;

    public GroundBattleUnitConfig Config { get; private set; }
    public bool IsHit { get; private set; }
    public GroundBattleOpponent Opponent { get; private set; }
    public Transform Tfm { get; private set; }
    public bool WillBeHit { get; private set; }
    /// <summary>
    /// Looked up from Services on first use and cached. The lookup is retried while it still
    /// returns null.
    /// </summary>
    private IGameObjectPoolService GameObjectPoolManager
    {
        get
        {
            if (this.cachedGameObjectPoolManager == null)
            {
                this.cachedGameObjectPoolManager = Services.GetService<IGameObjectPoolService>();
            }
            return this.cachedGameObjectPoolManager;
        }
    }
    private IAudioService AudioManager
    {
        get
        {
            if (this.cachedAudioManager == null)
            {
                this.cachedAudioManager = Services.GetService<IAudioService>();
            }
            return this.cachedAudioManager;
        }
    }

    public void Approach(float approachDuration)
    {
        StartCoroutine(this.ApproachCoroutine(approachDuration));
    }

    public void Attack(float attackDuration)
    {
        StartCoroutine(this.AttackCoroutine(attackDuration));
    }

    /// <summary>
    /// A coroutine cannot be started on an inactive GameObject, so the hit is dropped in that case.
    /// </summary>
    public void Hit(float hitPhaseDuration = 0f)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(this.HitCoroutine(hitPhaseDuration));
    }

    /// <summary>
    /// Must run after Awake, because Tfm is used. It also resets the hit flags, which matters for
    /// instances that come back from the pool.
    /// </summary>
    public void Init(GroundBattleOpponent opponent, GroundBattleUnitConfig config, float attackZoneXMin, float attackZoneXMax, float xPositionOffset)
    {
        this.Opponent = opponent;
        this.Config = config;

        this.attackZoneXMin = attackZoneXMin;
        this.attackZoneXMax = attackZoneXMax;
        this.IsHit = false;
        this.WillBeHit = false;

        // Units of the non-local opponent are mirrored: their X offset is negated here and their
        // sprites are flipped further down.
        if (opponent != GroundBattleViewer.Instance.LocalOpponent)
        {
            xPositionOffset = -xPositionOffset;
        }

        // The offset is added to the current position, not set, so the spawn position has to be
        // placed before Init.
        Tfm.position += xPositionOffset * Vector3.right;
        this.previousPosition = Tfm.position;
        this.attackZoneXMin += xPositionOffset;
        this.attackZoneXMax += xPositionOffset;

        // A failed load or a wrong asset type leaves the animator with a null controller.
        System.Object anim = Resources.Load(Config.AnimatorOverrideControllerPath);
        AnimatorOverrideController animOverride = anim as AnimatorOverrideController;
        animator.runtimeAnimatorController = animOverride;

        for (int i = 0; i < positionnedTfms.Length; i++)
        {
            Transform positionnedTfm = positionnedTfms[i];
            positionnedTfm.localPosition = Config.VisualYPositionOffset * Vector3.up;
        }

        bool hasASocle = Config.SocleSize > 0f;
        socle.gameObject.SetActive(hasASocle);
        if (hasASocle)
        {
            socle.localScale = Config.SocleSize * Vector3.one;
        }

        // The altitude line runs from the socle up to the raised visual, so it is shown only when
        // there is a socle and a positive Y offset.
        bool hasAnAltitudeLine = hasASocle && Config.VisualYPositionOffset > 0f;
        altitudeLine.gameObject.SetActive(hasAnAltitudeLine);
        if (hasAnAltitudeLine)
        {
            altitudeLine.SetPosition(1, Config.VisualYPositionOffset * Vector3.up);
        }

        for (int i = 0; i < xFlippedTfms.Length; i++)
        {
            Transform xFlippedTfm = xFlippedTfms[i];
            if (opponent != GroundBattleViewer.Instance.LocalOpponent)
            {
                xFlippedTfm.localScale = new Vector3(-1f, 1f, 1f);
            }
            else
            {
                xFlippedTfm.localScale = Vector3.one;
            }
        }

        GroundBattleViewer.Instance.RegisterUnit(this);

        // Example name: the opponent, then affinity and troop type joined, then "#" and the
        // counter, e.g. "X_AB#7".
        this.name = string.Format("{0}_{1}{2}#{3}", this.Opponent, this.Config.Affinity, this.Config.TroopType, nextUnitIndex++);

        Color opponentUnitColor = GroundBattleViewer.Instance.GetOpponentUnitColor(this.Opponent);
        Color opponentSocleColor = GroundBattleViewer.Instance.GetOpponentSocleColor(this.Opponent);

        for (int i = 0; i < this.unitColorSpriteRenderers.Length; i++)
        {
            SpriteRenderer spriteRenderer = this.unitColorSpriteRenderers[i];
            spriteRenderer.color = opponentUnitColor;
        }

        for (int i = 0; i < this.socleColorSpriteRenderers.Length; i++)
        {
            SpriteRenderer spriteRenderer = this.socleColorSpriteRenderers[i];
            spriteRenderer.color = opponentSocleColor;
        }

        this.muzzleFlashLight.color = opponentUnitColor;

        Color startLineColor = new Color(opponentUnitColor.r, opponentUnitColor.g, opponentUnitColor.b, altitudeLineStartAlpha);
        Color endLineColor = new Color(opponentUnitColor.r, opponentUnitColor.g, opponentUnitColor.b, altitudeLineEndAlpha);
        this.altitudeLine.SetColors(startLineColor, endLineColor);

        // Random speed factors per unit keep idle and attack animations of the same troop type out
        // of sync.
        float idleSpeedModifier = UnityEngine.Random.Range(idleSpeedModifierMin, idleSpeedModifierMax);
        this.animator.SetFloat("IdleSpeedModifier", idleSpeedModifier);

        float attackSpeedModifier = UnityEngine.Random.Range(attackSpeedModifierMin, attackSpeedModifierMax);
        this.animator.SetFloat("AttackSpeedModifier", attackSpeedModifier);

        this.animator.SetBool("HasAttackRecoveryAnim", Config.HasAttackRecoveryAnim);
        this.animator.SetBool("WillBeHit", false);
    }

    public override string ToString()
    {
        return this.name;
    }

    public void OnInstantiateImpactAnimEvent()
    {
        this.instantiateImpact = true;
    }

    public void OnPlayAudioMaterialAnimEvent(AudioMaterial audioMaterial)
    {
        this.audioMaterialToPlay = audioMaterial;
    }

    /// <summary>
    /// A unit whose death animation ends without a hit is still put through DoHit, so it is
    /// unregistered before it goes back to the pool.
    /// </summary>
    public void OnDeathAnimEnd()
    {
        if (!IsHit)
        {
            DoHit();
        }

        GameObjectPoolManager.Recycle(this.gameObject);
    }

    /// <summary>
    /// Unlike DoHit, this plays no hit animation and does not recycle the object.
    /// </summary>
    public void ForceExit()
    {
        StopAllCoroutines();

        GroundBattleViewer.Instance.UnregisterUnit(this);
    }

    private void DoInstantiateImpact()
    {
        if (string.IsNullOrEmpty(Config.ImpactPrefabPath))
        {
            return;
        }

        // The prefab is loaded from Resources on each impact. A missing path or a non-GameObject
        // asset skips the impact without an error.
        System.Object go = Resources.Load(Config.ImpactPrefabPath);
        GameObject impactPrefab = go as GameObject;

        if (impactPrefab == null)
        {
            return;
        }

        GameObject impactGo = GameObjectPoolManager.Instantiate(impactPrefab, this.impactSlot.position, Quaternion.identity, GroundBattleViewer.Instance.VFXContainer, true);
        GroundBattleVFX impactVFX = impactGo.GetComponent<GroundBattleVFX>();
        impactVFX.Init(GroundBattleViewer.Instance.GroundBattleRenderer, this.Opponent, 0f);
    }

    private void DoPlayAudioMaterial(AudioMaterial audioMaterial)
    {
        if (audioMaterial == null || audioEmitter == null)
        {
            return;
        }

        this.AudioManager.PostEvent(audioMaterial, audioEmitter.AudioEntityGUID);
    }

    /// <summary>
    /// Example with approachDuration 2: a delay fraction of 0.1 waits 0.2 s, and an early-end
    /// fraction of 0.8 gives 1.6 s, so the move lasts 1.4 s and ends 0.4 s before the phase.
    /// </summary>
    private IEnumerator ApproachCoroutine(float approachDuration)
    {
        float approachDelay = UnityEngine.Random.Range(approachDelayMin, approachDelayMax) * approachDuration;
        yield return new WaitForSeconds(approachDelay);

        Vector3 spawnPosition = Tfm.position;
        Vector3 attackPosition = new Vector3(UnityEngine.Random.Range(attackZoneXMin, attackZoneXMax), 0f, Tfm.position.z);

        // The unit moves only if the picked X is closer to x = 0 than where it stands; otherwise
        // it stays in place.
        if (Mathf.Abs(attackPosition.x) >= Mathf.Abs(Tfm.position.x))
        {
            yield break;
        }

        float approachEarlyEnd = UnityEngine.Random.Range(approachEarlyEndMin, approachEarlyEndMax) * approachDuration;

        float realApproachDuration = approachEarlyEnd - approachDelay;
        float approachEndTime = Time.time + realApproachDuration;

        while (Time.time < approachEndTime && !IsHit)
        {
            // The factor runs from 0 to 1 as the remaining time falls from realApproachDuration to
            // 0. X and Y are interpolated toward the target, whose Y is 0.
            Tfm.position = Vector3.Lerp(spawnPosition, attackPosition, 1f - (approachEndTime - Time.time) / realApproachDuration);
            yield return null;
        }
    }

    /// <summary>
    /// The troop type's extra delay is added after scaling, so it is in seconds. Example: duration
    /// 1, fraction 0.2, extra 0.3 gives a 0.5 s wait. With an early-end fraction of 0.9, the unit
    /// then waits 0.4 s.
    /// </summary>
    private IEnumerator AttackCoroutine(float attackDuration)
    {
        GroundBattleTroopTypeConfig troopTypeConfig = GroundBattleViewer.Instance.GetTroopTypeConfig(this.Config.TroopType);

        float attackDelay = UnityEngine.Random.Range(attackDelayMin, attackDelayMax) * attackDuration;
        attackDelay += troopTypeConfig.AttackAdditionalDelay;
        yield return new WaitForSeconds(attackDelay);

        float attackEarlyEnd = UnityEngine.Random.Range(attackEarlyEndMin, attackEarlyEndMax) * attackDuration;

        float realAttackDuration = attackEarlyEnd - attackDelay;

        this.animator.SetTrigger("Attack");

        yield return new WaitForSeconds(realAttackDuration);
    }

    private void Awake()
    {
        Tfm = GetComponent<Transform>();
        this.audioEmitter = GetComponent<AudioEmitter>();
    }

    /// <summary>
    /// StopAllCoroutines halts any running approach or attack, so the unit freezes where it was
    /// hit.
    /// </summary>
    private void DoHit()
    {
        this.IsHit = true;

        this.animator.SetTrigger("Hit");
        this.socle.gameObject.SetActive(false);
        this.altitudeLine.gameObject.SetActive(false);

        StopAllCoroutines();
        GroundBattleViewer.Instance.UnregisterUnit(this);
    }

    /// <summary>
    /// WillBeHit is raised at once, before the delay, so the animator and other code know the unit
    /// is doomed. With the default phase length of 0, the delay is 0.
    /// </summary>
    private IEnumerator HitCoroutine(float hitPhaseDuration)
    {
        this.WillBeHit = true;
        this.animator.SetBool("WillBeHit", true);

        float hitDelay = UnityEngine.Random.Range(hitDelayMin, hitDelayMax) * hitPhaseDuration;

        yield return new WaitForSeconds(hitDelay);

        DoHit();
    }

    /// <summary>
    /// MoveSpeed is the distance moved since the last frame, not divided by deltaTime.
    /// </summary>
    private void LateUpdate()
    {
        if (this.animator.isInitialized)
        {
            Vector3 currentDelta = Tfm.position - previousPosition;
            this.animator.SetFloat("MoveSpeed", currentDelta.magnitude);
        }

        this.previousPosition = Tfm.position;

        if (this.instantiateImpact)
        {
            DoInstantiateImpact();
            this.instantiateImpact = false;
        }

        if (this.audioMaterialToPlay != null)
        {
            DoPlayAudioMaterial(audioMaterialToPlay);
            this.audioMaterialToPlay = null;
        }
    }
}
