/*
 * Posts the definition's start and end audio events as 2D events through the audio service and
 * never sets camera offsets. Start clears the start flag and then tries to post. Update tries
 * again while the state is Initializing, and Stop posts the end event before moving to Finished or
 * Ending. Each flag is set after its first attempt, whether or not a name was set or the service
 * existed, so at most one post is made per flag. Start resets only the start flag.
 */
using System;

using UnityEngine;

using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;

public class CameraAlteration_Audio : CameraAlteration
{
    private CameraAlterationDefinition_Audio definition;
    private bool startEventLaunched;
    private bool endEventLaunched;

    public CameraAlteration_Audio(CameraAlterationDefinition_Audio definition)
        : base(definition)
    {
        if (definition == null)
            throw new System.ArgumentNullException("definition");

        this.definition = definition;
    }

    public override void Start(double startTime, double endTime, CameraParameters cameraParameters)
    {
        // Cleared before base.Start so a restarted alteration posts its start event again.
        this.startEventLaunched = false;

        base.Start(startTime, endTime, cameraParameters);

        this.LaunchStartEventIFN();
    }

    /// <summary>
    /// Sets the state directly rather than through base.Stop. It posts the end event before the
    /// state changes, in both the instant and the gradual case.
    /// </summary>
    public override void Stop(bool instant)
    {
        this.LaunchEndEventIFN();

        if (instant)
        {
            this.SetStateCurrent(State.Finished);
        }
        else
        {
            this.SetStateCurrent(State.Ending);
        }
    }

    public override void Update(double currentTime, CameraParameters cameraParameters)
    {
        base.Update(currentTime, cameraParameters);

        // Only has an effect if the start flag is still clear; after Start it is already set.
        if (StateCurrent == State.Initializing)
            this.LaunchStartEventIFN();
    }

    private void LaunchStartEventIFN()
    {
        if (!startEventLaunched)
        {
            if (!string.IsNullOrEmpty(this.definition.StartEventName))
            {
                IAudioService audioService = Services.GetService<IAudioService>();
                if (audioService != null)
                    audioService.Post2DEvent(this.definition.StartEventName);
            }

            this.startEventLaunched = true;
        }
    }

    private void LaunchEndEventIFN()
    {
        if (!endEventLaunched)
        {
            if (!string.IsNullOrEmpty(this.definition.EndEventName))
            {
                IAudioService audioService = Services.GetService<IAudioService>();
                if (audioService != null)
                    audioService.Post2DEvent(this.definition.EndEventName);
            }

            this.endEventLaunched = true;
        }
    }
}
