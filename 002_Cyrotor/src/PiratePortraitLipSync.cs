/*
 * Plays pirate portrait dialogue through the lip-sync service under the fixed event name
 * "PlayDiaDiploPirate", with the stored attitude and the dialogue type as arguments. SetAttitude
 * records the attitude and sets the animator state at once. PlayDialogue applies the same guards
 * as the diplomatic portrait before PlayNow sends the event and records the returned sequence id.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using RogoDigital.Lipsync;
using System.Collections.Generic;
using UnityEngine;



public class PiratePortraitLipSync : PortraitLipSync
{
    private static readonly StaticString DialogueName = "PlayDiaDiploPirate";

    private IAudioModulesService audioModulesService;
    private PirateDialogueType previousDialoguePlayed;
    PirateAttitudeType attitude;

    /// <summary>
    /// Requires Initialize to have found the state setter. Confident and Bold show the neutral
    /// state, Reckless the friendly one, and Cold and Neutral the hostile one; Unset or unlisted
    /// attitudes are stored without touching the animator.
    /// </summary>
    public void SetAttitude(PirateAttitudeType attitude)
    {
        this.attitude = attitude;

        switch (attitude)
        {
            case PirateAttitudeType.Confident:
            case PirateAttitudeType.Bold:
                this.animationBoolSetter.SetNeutral();
                break;
            case PirateAttitudeType.Reckless:
                this.animationBoolSetter.SetFriendly();
                break;
            case PirateAttitudeType.Cold:
            case PirateAttitudeType.Neutral:
                this.animationBoolSetter.SetHostile();
                break;
        }
    }

    public void PlayDialogue(PirateDialogueType dialogueType, bool cancelIfAlreadyPlaying = true, bool allowMultipleIdenticalPlay = false)
    {
        if (this.lipSync == null)
        {
            return;
        }
        // While a sequence is running, new requests are dropped when cancelIfAlreadyPlaying is
        // true.
        if (cancelIfAlreadyPlaying && this.currentSequenceId != 0u)
        {
            return;
        }
        // The same dialogue is refused while the identical-play timer is still positive, unless
        // allowMultipleIdenticalPlay is set.
        if (this.previousDialoguePlayed == dialogueType && !allowMultipleIdenticalPlay && this.multipleIdenticalPlayTimer > 0f)
        {
            return;
        }
        if (this.lipSync.isPlaying)
        {
            this.lipSync.Stop(true);
        }
        this.PlayNow(dialogueType);
    }

    private void PlayNow(PirateDialogueType dialogueType)
    {
        if (this.lipsyncService == null)
        {
            this.lipsyncService = Services.GetService<ILipSyncService>();
        }
        StaticString[] dynamicDialogueArguments = this.GetDynamicDialogueArguments(dialogueType);
        this.currentSequenceId = this.lipsyncService.PlayLipSync(this.lipSync, PiratePortraitLipSync.DialogueName, dynamicDialogueArguments);
        // Recorded for the identical-play guard; the notification then lets receivers see Talk
        // turn true.
        this.previousDialoguePlayed = dialogueType;
        this.NotifyAnimationDataChanged();
    }

    private StaticString[] GetDynamicDialogueArguments(PirateDialogueType dialogueType)
    {
        List<StaticString> fullDialogueEventNameList = new List<StaticString>();

        // Each argument is Wwise-cased and then suffixed, e.g. attitude Bold gives "BoldPirate";
        // an Unset attitude adds no argument.
        if (this.attitude != PirateAttitudeType.Unset)
        {
            fullDialogueEventNameList.Add(FormatDialogueArgument(ToWwiseFormat(this.attitude.ToString())));
        }

        fullDialogueEventNameList.Add(FormatDialogueArgument(ToWwiseFormat(dialogueType.ToString())));

        return fullDialogueEventNameList.ToArray();
    }

    private StaticString FormatDialogueArgument(StaticString argument)
    {
        return argument + "Pirate";
    }
}
