/*
 * Drives a diplomatic portrait's lip-synced dialogue from the watched empire's faction and from
 * its attitude toward the watching empire. Bind sets the faction affinity, whose setter sends
 * audio module unload and load events, and then the base Bind calls Refresh. Refresh parses the
 * relation's attitude name into a micro attitude. Assigning it derives the lip-sync attitude,
 * which InferMacroAttitude reduces to friendly, hostile or neutral before starting a coroutine
 * that applies that state once the animator is ready. PlayDialogue applies the inherited sequence
 * and timer guards, and PlayNow sends an event named from the affinity, with the attitude and the
 * dialogue type as arguments.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using RogoDigital.Lipsync;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Application = UnityEngine.Application;

public class DiplomaticPortraitLipSync : PortraitLipSync
{
    private static readonly StaticString DialogueEventPrefix = "PlayDiaDiplo";

    /// <summary>
    /// Holds the affinity already passed through ToWwiseFormat; it is written only through the
    /// factionAffinity property, so that audio modules get the matching load and unload events.
    /// </summary>
    private StaticString _factionAffinity;
    private DiplomaticMicroAttitudeType _microAttitude;

    private DiplomaticMacroAttitudeType macroAttitude;
    /// <summary>
    /// Derived from the micro attitude on every assignment, or overridden by PlayDialogue until the
    /// micro attitude is next assigned; Unset means no attitude argument is sent.
    /// </summary>
    private DiplomaticLipSyncAttitudeType lipSyncAttitude;



    private IAudioModulesService audioModulesService;
    /// <summary>
    /// Last dialogue sent to the service; together with the inherited identical-play timer it
    /// blocks immediate repeats, and OnDisable clears it.
    /// </summary>
    private DiplomaticDialogueType previousDialoguePlayed;

    #region Public Properties

    public DiplomaticLipSyncAttitudeType LipSyncAttitude
    {
        get { return this.lipSyncAttitude; }
    }

    #endregion

    #region Events

    public event Action OnDialogueSequenceFinished;

    #endregion


    #region Private Properties
    /// <summary>
    /// This method sends a Module Event message with the current value of the faction Affinity
    /// to all audio modules in the game. You are responsible for handling this message and making the required modifications.
    /// For instance, with Wwise, the faction name has to be reformated to lower-case except for the first character.
    /// </summary>
    private StaticString factionAffinity
    {
        get { return this._factionAffinity; }
        set
        {
            // Compares the incoming raw value with the stored, already formatted one, so only an
            // exact match skips the unload and reload.
            if (this.factionAffinity == value)
            {
                return;
            }

            // If play-mode, perform cleanup
            if (Application.isPlaying)
            {
                // Cache service
                if (null == this.audioModulesService)
                {
                    this.audioModulesService = Services.GetService<IAudioModulesService>();
                }

                // Send unload event
                if (!string.IsNullOrEmpty(this.factionAffinity) && this.audioModulesService != null)
                {
                    this.audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.DialogueUnload, this.factionAffinity);
                }
            }

            // Stored in Wwise casing, so the next unload event and GetDynamicDialogueName see the
            // formatted name.
            this._factionAffinity = PortraitLipSync.ToWwiseFormat(value);

            // Send load event
            if (!string.IsNullOrEmpty(this.factionAffinity) && this.audioModulesService != null)
            {
                // The service is fetched only in play mode, so outside it no load event goes out
                // unless a service was cached during play.
                this.audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.DialogueLoad, this.factionAffinity);
            }
        }
    }

    private DiplomaticMicroAttitudeType microAttitude
    {
        get { return this._microAttitude; }
        set
        {
            // Every assignment recomputes lipSyncAttitude and discards any override passed to
            // PlayDialogue.
            this._microAttitude = value;
            this.lipSyncAttitude = this.GetLipSyncAttitude(this.microAttitude);
        }
    }


    #endregion

    public override void Bind(Empire empireWatching, Empire empireWatched)
    {
        if (empireWatched != null)
        {
            // Setting the faction sends the audio unload and load events before base.Bind stores
            // the empires and calls Refresh.
            this.SetFaction(empireWatched);
        }
        base.Bind(empireWatching, empireWatched);
    }

    public override void Unbind()
    {
        this.Stop();
        this.factionAffinity = null;
        // Assigning Unsure sets lipSyncAttitude to Suspicious through the setter, so the explicit
        // Unset on the next line must come after it.
        this.microAttitude = DiplomaticMicroAttitudeType.Unsure;
        this.lipSyncAttitude = DiplomaticLipSyncAttitudeType.Unset;

        base.Unbind();
    }

    public override void Refresh()
    {
        base.Refresh();
        // Nothing is derived for a portrait that watches its own empire, or when either empire is
        // missing.
        if (this.empireWatched != this.empireWatching && this.empireWatched != null && this.empireWatching != null)
        {
            DepartmentOfForeignAffairs watchedForeignAffairs = this.empireWatched.GetAgency<DepartmentOfForeignAffairs>();
            if (watchedForeignAffairs == null)
            {
                return;
            }
            DiplomaticRelation diplomaticRelation = watchedForeignAffairs.GetDiplomaticRelation(this.empireWatching);
            // A missing agency, relation or attitude name leaves every attitude as it was.
            if (diplomaticRelation == null || string.IsNullOrEmpty(diplomaticRelation.AttitudeName))
            {
                return;
            }
            try
            {
                // The attitude name must match a DiplomaticMicroAttitudeType member exactly.
                // Otherwise Enum.Parse throws, the exception is logged, and the micro attitude
                // keeps its previous value.
                this.microAttitude = (DiplomaticMicroAttitudeType)Enum.Parse(typeof(DiplomaticMicroAttitudeType), diplomaticRelation.AttitudeName);
            }
            catch (Exception ex)
            {
                Diagnostics.LogException(ex);
            }
            // Runs even after a parse failure, in which case the previous lipSyncAttitude is
            // pushed to the animator again.
            this.InferMacroAttitude(this.lipSyncAttitude);
        }
    }


    public void PlayDialogue(DiplomaticDialogueType dialogueType, bool cancelIfAlreadyPlaying = true, bool allowMultipleIdenticalPlay = false, DiplomaticLipSyncAttitudeType lipSyncAttitude = DiplomaticLipSyncAttitudeType.Unset)
    {
        if (this.lipSync == null)
        {
            return;
        }
        // With cancelIfAlreadyPlaying set, a request made while a sequence is running is dropped
        // instead of replacing it.
        if (cancelIfAlreadyPlaying && this.currentSequenceId != 0u)
        {
            return;
        }
        // The same dialogue is refused while the identical-play timer, started when the previous
        // sequence stopped, is still positive.
        if (this.previousDialoguePlayed == dialogueType && !allowMultipleIdenticalPlay && this.multipleIdenticalPlayTimer > 0f)
        {
            return;
        }
        if (this.lipSync.isPlaying)
        {
            this.lipSync.Stop(true);
        }
        // A non-Unset override replaces the stored attitude and stays until the micro attitude is
        // next assigned.
        if (lipSyncAttitude != DiplomaticLipSyncAttitudeType.Unset)
        {
            this.lipSyncAttitude = lipSyncAttitude;
        }
        this.PlayNow(dialogueType);
    }



    public void InferMacroAttitude(DiplomaticLipSyncAttitudeType attitude)
    {
        // Groups the eight lip-sync attitudes into three animator states; Unset and any unlisted
        // value log a warning and count as Neutral.
        switch (attitude)
        {
            case DiplomaticLipSyncAttitudeType.Elated:
            case DiplomaticLipSyncAttitudeType.Warm:
                macroAttitude = DiplomaticMacroAttitudeType.Friendly;
                break;
            case DiplomaticLipSyncAttitudeType.Angry:
            case DiplomaticLipSyncAttitudeType.Cocky:
            case DiplomaticLipSyncAttitudeType.Scared:
                macroAttitude = DiplomaticMacroAttitudeType.Hostile;
                break;
            case DiplomaticLipSyncAttitudeType.Offended:
            case DiplomaticLipSyncAttitudeType.Sly:
            case DiplomaticLipSyncAttitudeType.Suspicious:
                macroAttitude = DiplomaticMacroAttitudeType.Neutral;
                break;
            default:
                Diagnostics.LogWarning("No macro attitude can be deducted from attitude: {0}", attitude.ToString());
                macroAttitude = DiplomaticMacroAttitudeType.Neutral;
                break;
        }

        // The coroutine runs on the service object when a lipsync service is cached and on this
        // portrait otherwise. If the service is not a MonoBehaviour, the cast yields null and
        // nothing starts; an inactive or disabled holder also skips the animator update.
        var coroutineHolder = this.GetCoroutineHolder();
        if (coroutineHolder != null && coroutineHolder.isActiveAndEnabled)
        {
            coroutineHolder.StartCoroutine(UpdateAnimatorAttitudeStateCoroutine());
        }
    }

    /// <summary>
    /// Steps an attitude one level down the chain Elated, Warm, Sly, Cocky, Scared, Offended,
    /// Suspicious, Angry. Angry maps to itself, and Unset or unlisted values give Unset. For
    /// example, Sly degrades twice to Scared.
    /// </summary>
    public DiplomaticLipSyncAttitudeType GetDegradeLipSyncAttitude(DiplomaticLipSyncAttitudeType attitude)
    {
        switch (attitude)
        {
            case DiplomaticLipSyncAttitudeType.Unset:
                return DiplomaticLipSyncAttitudeType.Unset;
            case DiplomaticLipSyncAttitudeType.Offended:
                return DiplomaticLipSyncAttitudeType.Suspicious;
            case DiplomaticLipSyncAttitudeType.Scared:
                return DiplomaticLipSyncAttitudeType.Offended;
            case DiplomaticLipSyncAttitudeType.Cocky:
                return DiplomaticLipSyncAttitudeType.Scared;
            case DiplomaticLipSyncAttitudeType.Sly:
                return DiplomaticLipSyncAttitudeType.Cocky;
            case DiplomaticLipSyncAttitudeType.Warm:
                return DiplomaticLipSyncAttitudeType.Sly;
            case DiplomaticLipSyncAttitudeType.Elated:
                return DiplomaticLipSyncAttitudeType.Warm;
            case DiplomaticLipSyncAttitudeType.Suspicious:
            case DiplomaticLipSyncAttitudeType.Angry:
                return DiplomaticLipSyncAttitudeType.Angry;
        }

        return DiplomaticLipSyncAttitudeType.Unset;
    }

    public IEnumerator UpdateAnimatorAttitudeStateCoroutine()
    {
        // Polls once per frame until the state setter exists, is enabled and has an initialized
        // Animator. macroAttitude is read only after that, so when several coroutines are waiting,
        // the latest value wins.
        while (this.animationBoolSetter == null || !this.animationBoolSetter.enabled || !this.animationBoolSetter.Animator.isInitialized)
        {
            yield return null;
        }

        switch (this.macroAttitude)
        {
            case DiplomaticMacroAttitudeType.Friendly:
                this.animationBoolSetter.SetFriendly();
                break;
            case DiplomaticMacroAttitudeType.Hostile:
                this.animationBoolSetter.SetHostile();
                break;
            default:
                this.animationBoolSetter.SetNeutral();
                break;
        }
    }
    /// <summary>
    /// To update the Diplomatic Lipsync faction Affinity, use this method. The affinity passed
    /// will be changed to match the Wwise casing format.
    /// </summary>
    /// <param name="faction"></param>
    public void SetFaction(Faction faction)
    {
        // Drops the first 15 characters of the mapping's string form, and Substring throws if that
        // string is shorter; the property setter then applies Wwise casing.
        string affinity = faction.AffinityMapping.ToString();
        this.factionAffinity = affinity.Substring(15);
    }

    public void SetFaction(Empire empire)
    {
        this.SetFaction(empire.Faction);
    }

    protected override void OnDisable()
    {
        // Forgets the last dialogue so the identical-play guard does not block it after
        // re-enabling; base.OnDisable then stops the sequence.
        this.previousDialoguePlayed = DiplomaticDialogueType.None;
        base.OnDisable();
    }

    private void PlayNow(DiplomaticDialogueType dialogueType)
    {
        if (this.lipsyncService == null)
        {
            this.lipsyncService = Services.GetService<ILipSyncService>();
        }
        // Name and arguments are built from the affinity and attitude current at play time.
        StaticString eventName = this.GetDynamicDialogueName();
        StaticString[] eventArguments = this.GetDynamicDialogueArguments(dialogueType);

        // The returned id marks this portrait as talking until the stop callback or Stop resets it
        // to 0.
        this.currentSequenceId = this.lipsyncService.PlayLipSync(this.lipSync, eventName, eventArguments);
        this.previousDialoguePlayed = dialogueType;

        // Receivers re-query GetAnimationDatas, which now reports Talk as true for the nonzero id.
        this.NotifyAnimationDataChanged();
    }



    private DiplomaticLipSyncAttitudeType GetLipSyncAttitude(DiplomaticMicroAttitudeType microAttitude)
    {
        // Maps each micro attitude to one of eight voiced attitudes. Unset and unknown values fall
        // back to Suspicious, so the result is never Unset.
        switch (microAttitude)
        {
            case DiplomaticMicroAttitudeType.Unset:
            case DiplomaticMicroAttitudeType.Wary:
            case DiplomaticMicroAttitudeType.Reserved:
            case DiplomaticMicroAttitudeType.Watchful:
            case DiplomaticMicroAttitudeType.Unsure:
            case DiplomaticMicroAttitudeType.Defensive:
            case DiplomaticMicroAttitudeType.Worried:
                return DiplomaticLipSyncAttitudeType.Suspicious;
            case DiplomaticMicroAttitudeType.Angry:
            case DiplomaticMicroAttitudeType.Hostile:
            case DiplomaticMicroAttitudeType.Vindictive:
            case DiplomaticMicroAttitudeType.Threatening:
            case DiplomaticMicroAttitudeType.Aggressive:
                return DiplomaticLipSyncAttitudeType.Angry;
            case DiplomaticMicroAttitudeType.Cordial:
            case DiplomaticMicroAttitudeType.Welcoming:
            case DiplomaticMicroAttitudeType.Flattered:
            case DiplomaticMicroAttitudeType.Safe:
            case DiplomaticMicroAttitudeType.Loyal:
                return DiplomaticLipSyncAttitudeType.Warm;
            case DiplomaticMicroAttitudeType.Happy:
            case DiplomaticMicroAttitudeType.Friendly:
                return DiplomaticLipSyncAttitudeType.Elated;
            case DiplomaticMicroAttitudeType.Recovering:
            case DiplomaticMicroAttitudeType.Insulted:
            case DiplomaticMicroAttitudeType.Wounded:
            case DiplomaticMicroAttitudeType.Offended:
                return DiplomaticLipSyncAttitudeType.Offended;
            case DiplomaticMicroAttitudeType.Deceitful:
            case DiplomaticMicroAttitudeType.Sneaky:
                return DiplomaticLipSyncAttitudeType.Sly;
            case DiplomaticMicroAttitudeType.Terrified:
            case DiplomaticMicroAttitudeType.Surprised:
            case DiplomaticMicroAttitudeType.Distressed:
                return DiplomaticLipSyncAttitudeType.Scared;
            case DiplomaticMicroAttitudeType.Confident:
            case DiplomaticMicroAttitudeType.Triumphant:
                return DiplomaticLipSyncAttitudeType.Cocky;
            default:
                {
                    Diagnostics.LogWarning("Unknown DiplomaticMicroAttitudeType: " + microAttitude.ToString());
                    return DiplomaticLipSyncAttitudeType.Suspicious;
                }
        }
    }

    private MonoBehaviour GetCoroutineHolder()
    {
        if (this.lipsyncService != null)
        {
            return this.lipsyncService as MonoBehaviour;
        }
        return this;
    }

    private StaticString GetDynamicDialogueName()
    {
        // An unset affinity is only logged; the event is still sent, and for an empty affinity its
        // name is just the prefix.
        if (StaticString.IsNullOrEmpty(this.factionAffinity))
        {
            Diagnostics.LogError("Cannot play lipsync when the faction affinity is unset");
        }

        // Re-formatting the stored affinity leaves it unchanged, e.g. an affinity "Abcd" gives
        // "PlayDiaDiploAbcd".
        return DialogueEventPrefix + PortraitLipSync.ToWwiseFormat(this.factionAffinity);
    }


    private StaticString[] GetDynamicDialogueArguments(DiplomaticDialogueType dialogueType)
    {
        List<StaticString> fullDialogueEventNameList = new List<StaticString>();

        // An Unset attitude is left out, so the array is either [attitude, dialogue] or just
        // [dialogue], each in Wwise casing; e.g. Warm with a type named "AbCd" gives ["Warm",
        // "Abcd"].
        if (this.lipSyncAttitude != DiplomaticLipSyncAttitudeType.Unset)
        {
            fullDialogueEventNameList.Add(ToWwiseFormat(this.lipSyncAttitude.ToString()));
        }

        fullDialogueEventNameList.Add(ToWwiseFormat(dialogueType.ToString()));

        return fullDialogueEventNameList.ToArray();
    }



    protected override void LipsyncService_OnLipsyncStopped(uint sequenceId, bool wasAborted)
    {
        base.LipsyncService_OnLipsyncStopped(sequenceId, wasAborted);

        if (sequenceId == this.currentSequenceId)
        {
            if (this.OnDialogueSequenceFinished != null)
            {
                this.OnDialogueSequenceFinished();
            }
        }
    }
}
