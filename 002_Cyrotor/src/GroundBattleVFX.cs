/*
 * Sets up and plays a pooled battle effect. Init tints it in the opponent's colour, applies random
 * flip, speed, position offset and scale, then starts the animation after an optional delay. Audio
 * requested by animation events is played in LateUpdate.
 */
using UnityEngine;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;

public class GroundBattleVFX : MonoBehaviour
{
    /// <summary>
    /// An empty string skips the matching animator call in Init or DoPlay.
    /// </summary>
    [SerializeField]
    private string animSpeedMultiplierParam = "SpeedMultiplier";
    [SerializeField]
    private string animStartTrigger = "StartAnim";
    [SerializeField]
    private SpriteRenderer[] playerSpriteRenderers;
    [SerializeField]
    [global::UnityEngine.Serialization.FormerlySerializedAs("light")]
    private Light pointLight;
    [SerializeField]
    private float positionOffsetMax;
    [SerializeField]
    private float scaleMax = 1f;
    [SerializeField]
    private float scaleMin = 1f;
    [SerializeField]
    private float speedMultiplierMax = 1f;
    [SerializeField]
    private float speedMultiplierMin = 1f;
    [SerializeField]
    private SpriteRenderer[] xFlippableSpriteRenderers;

    private Transform tfm;
    private Animator animator;
    private IAudioService audioManager;
    private AudioEmitter audioEmitter;

    private GroundBattleTerrainRenderer groundBattleRenderer;
    public GroundBattleTerrainRenderer GroundBattleRenderer
    {
        get { return this.groundBattleRenderer; }
    }

    private AudioMaterial audioMaterialToPlay;

    /// <summary>
    /// Must run after Awake, which caches tfm and animator. Called from GroundBattleUnit with a
    /// delay of 0.
    /// </summary>
    public virtual void Init(GroundBattleTerrainRenderer groundBattleRenderer, GroundBattleOpponent opponent, float delay = 0f)
    {
        this.groundBattleRenderer = groundBattleRenderer;
        Color opponentUnitColor = GroundBattleViewer.Instance.GetOpponentUnitColor(opponent);

        for (int i = 0, count = playerSpriteRenderers.Length; i < count; i++)
        {
            SpriteRenderer spriteRenderer = playerSpriteRenderers[i];
            spriteRenderer.color = opponentUnitColor;
        }

        if (pointLight != null)
        {
            pointLight.color = opponentUnitColor;
        }

        for (int i = 0, count = xFlippableSpriteRenderers.Length; i < count; i++)
        {
            SpriteRenderer spriteRenderer = xFlippableSpriteRenderers[i];
            // Each sprite independently gets about a 50% chance of being mirrored.
            spriteRenderer.flipX = UnityEngine.Random.Range(0f, 1f) > 0.5f;
        }

        if (!string.IsNullOrEmpty(animSpeedMultiplierParam))
        {
            animator.SetFloat(animSpeedMultiplierParam, UnityEngine.Random.Range(speedMultiplierMin, speedMultiplierMax));
        }

        // The random point in the unit circle is spread over the ground plane: its x goes to X and
        // its y goes to Z. It is added to the current position, so it shifts the spawn point by up
        // to positionOffsetMax.
        Vector2 positionOffset = UnityEngine.Random.insideUnitCircle * positionOffsetMax;
        tfm.position += new Vector3(positionOffset.x, 0f, positionOffset.y);

        tfm.localScale = UnityEngine.Random.Range(scaleMin, scaleMax) * Vector3.one;

        StartCoroutine(PlayCoroutine(delay));
    }

    public void OnPlayAudioMaterialAnimEvent(AudioMaterial audioMaterial)
    {
        this.audioMaterialToPlay = audioMaterial;
    }

    /// <summary>
    /// Stops a delayed start still pending in PlayCoroutine. The animation itself is not stopped.
    /// </summary>
    public void ForceExit()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Virtual so subclasses can change what starting the effect does.
    /// </summary>
    protected virtual void DoPlay()
    {
        if (!string.IsNullOrEmpty(animStartTrigger))
        {
            animator.SetTrigger(animStartTrigger);
        }
    }

    private IEnumerator PlayCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        DoPlay();
    }

    private void DoPlayAudioMaterial(AudioMaterial audioMaterial)
    {
        if (audioMaterial == null || audioEmitter == null)
        {
            return;
        }

        // The service is fetched lazily and checked again, so a missing audio service skips the
        // sound.
        if (this.audioManager == null)
        {
            this.audioManager = Services.GetService<IAudioService>();
        }

        if (this.audioManager != null)
        {
            this.audioManager.PostEvent(audioMaterial, this.audioEmitter.AudioEntityGUID);
        }
    }

    private void Awake()
    {
        tfm = GetComponent<Transform>();
        animator = GetComponent<Animator>();
        this.audioEmitter = GetComponent<AudioEmitter>();
    }

    private void LateUpdate()
    {
        if (this.audioMaterialToPlay != null)
        {
            DoPlayAudioMaterial(audioMaterialToPlay);
            this.audioMaterialToPlay = null;
        }
    }
}
