/*
 * Base for animated portraits whose speech is played through the lip-sync service and tracked by
 * one sequence id, where 0 means silent. Awake runs Initialize to find the child LipSync, its
 * state setter and the animation data receiver. Bind then stores the two empires, binds the
 * receiver, subscribes to the service's stop event and calls Refresh for subclasses. Subclasses
 * set currentSequenceId when they play, and the stop handler clears it for the matching id and
 * starts the between-play timers that Update counts down. GetAnimationDatas exposes a single
 * "Talk" boolean that is true while an id is held.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using RogoDigital.Lipsync;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;




public abstract class PortraitLipSync : MonoBehaviour, IAnimationDataProvider
{
    [SerializeField]
    private float minimumDelayBetweenIdenticalPlays = 8f;

    [SerializeField]
    private float minimumDelayBetweenPlays;


    protected LipSync lipSync;
    /// <summary>
    /// Found on the LipSync's own object by Initialize; it stays null when that component is
    /// missing.
    /// </summary>
    protected LipSyncAnimatorStateSetter animationBoolSetter;

    protected Empire empireWatching;
    protected Empire empireWatched;

    protected IAnimationDataReceiver animationDataReceiver;


    protected ILipSyncService lipsyncService;

    protected float delayTimer;
    protected float multipleIdenticalPlayTimer;

    protected uint currentSequenceId;



    protected AnimationData animationData = new AnimationData()
    {
        Name = "Talk",
        Type = AnimationEventType.Boolean
    };


    public event Action OnAnimationDataChanged;


    /// <summary>
    /// Performs basic operations like finding the lipsync, its animator state setter and the animation data receiver.
    /// Awake calls this method.
    /// </summary>
    public void Initialize(bool debug = false)
    {
        this.lipSync = this.GetComponentInChildren<LipSync>();
        // Each missing piece ends setup early: without a LipSync nothing else is found, and
        // without a gestures animator or a state setter the data receiver is not looked up either.
        if (this.lipSync == null)
        {
            Diagnostics.LogWarning("Animated Portrait '{0}' has no child LipSync component", this.name);
            return;
        }

        if (this.lipSync.gesturesAnimator == null)
        {
            Diagnostics.LogError("LipSync '{0}' has no Animator", this.lipSync.name);
            return;
        }

        this.animationBoolSetter = this.lipSync.GetComponent<LipSyncAnimatorStateSetter>();
        if (this.animationBoolSetter == null)
        {
            Diagnostics.LogWarning("LipSync '{0}' has no AnimBoolSetter component", this.lipSync.name);
            return;
        }

        this.animationDataReceiver = this.GetComponent<AnimationDataReceiver>();

        if (debug)
        {
            if (this.lipsyncService == null)
            {
                this.lipsyncService = Services.GetService<ILipSyncService>();
            }
            if (this.lipsyncService != null)
            {
                this.lipsyncService.OnLipsyncStopped += LipsyncService_OnLipsyncStopped;
            }
        }
    }

    public virtual void Bind(Empire empireWatching, Empire empireWatched)
    {
        this.empireWatching = empireWatching;
        this.empireWatched = empireWatched;

        if (this.animationDataReceiver != null)
        {
            this.animationDataReceiver.Bind(this);
        }

        this.lipsyncService = Services.GetService<ILipSyncService>();
        this.lipsyncService.OnLipsyncStopped += this.LipsyncService_OnLipsyncStopped;

        this.Refresh();
    }

    public virtual void Unbind()
    {
        this.Stop();

        if (this.animationDataReceiver != null)
        {
            this.animationDataReceiver.Unbind(this);
        }

        if (this.lipsyncService != null)
        {
            // Unsubscribed here so the stop handler no longer runs once the portrait is unbound.
            this.lipsyncService.OnLipsyncStopped -= this.LipsyncService_OnLipsyncStopped;
            this.lipsyncService = null;
        }

        this.empireWatched = null;
        this.empireWatching = null;
        this.currentSequenceId = 0u;
    }

    public void Stop()
    {
        if (this.currentSequenceId != 0)
        {
            this.lipsyncService.StopLipSync(this.lipSync, this.currentSequenceId);
            this.currentSequenceId = 0;
        }
    }

    public virtual void Refresh() { }

    public IEnumerable<AnimationData> GetAnimationDatas(IAnimationDataReceiver receiver)
    {
        // Value is recomputed on each enumeration, and the same AnimationData instance is yielded
        // every time.
        this.animationData.Value = (this.currentSequenceId != 0);
        yield return this.animationData;
    }

    public static StaticString ToWwiseFormat(string str)
    {
        // Keeps the first character and lowercases the rest, e.g. "HELLO" becomes "Hello" and
        // "AbCd" becomes "Abcd"; strings shorter than 2 characters come back unchanged.
        if (str.Length < 2)
        {
            return str;
        }

        return str[0] + str.Substring(1).ToLower();
    }

    #region Unity Methods

    protected virtual void Awake()
    {
        this.Initialize();
    }

    protected virtual void OnDisable()
    {
        this.Stop();
    }

    protected virtual void OnDestroy()
    {
        // Unbinding on destroy also stops the sequence and removes the service subscription.
        this.Unbind();
    }

    protected virtual void Update()
    {
        // The timers only count down while positive and may end slightly below zero; the guards
        // test them with > 0.
        if (this.delayTimer > 0f)
        {
            this.delayTimer -= Time.deltaTime;
        }
        if (this.multipleIdenticalPlayTimer > 0f)
        {
            this.multipleIdenticalPlayTimer -= Time.deltaTime;
        }
    }

    #endregion

    protected void NotifyAnimationDataChanged()
    {
        if (this.OnAnimationDataChanged != null)
        {
            this.OnAnimationDataChanged();
        }
    }

    protected virtual void LipsyncService_OnLipsyncStopped(uint sequenceId, bool wasAborted)
    {
        // Only the sequence this portrait started is handled: the id is reset, both delay timers
        // restart, and receivers are told that Talk turned false.
        if (sequenceId == this.currentSequenceId)
        {
            this.currentSequenceId = 0;
            this.delayTimer = this.minimumDelayBetweenPlays;
            this.multipleIdenticalPlayTimer = this.minimumDelayBetweenIdenticalPlays;
            this.NotifyAnimationDataChanged();
        }
    }
}
