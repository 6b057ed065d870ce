/*
 * Sends discovery events through the discovery renderer service and never sets camera offsets.
 * Start sends the definition's start index, and Stop sends its end index, each with a parameter of
 * 0. Indices of zero or below, and a missing service, send nothing. Stop does not check the
 * current state, so every call sends the end event again before moving to Finished or Ending.
 */
using System;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class CameraAlteration_Event : CameraAlteration
{
    private CameraAlterationDefinition_Event definition;
    private bool startEventLaunched;
    private bool endEventLaunched;

    public CameraAlteration_Event(CameraAlterationDefinition_Event definition)
        : base(definition)
    {
        if (definition == null)
            throw new System.ArgumentNullException("definition");

        this.definition = definition;
    }

    public override void Start(double startTime, double endTime, CameraParameters cameraParameters)
    {
        base.Start(startTime, endTime, cameraParameters);

        this.startEventLaunched = true;
        this.LaunchEventIFN(definition.StartEventIndex);

        this.endEventLaunched = false;
    }

    public override void Stop(bool instant)
    {
        this.endEventLaunched = true;
        this.LaunchEventIFN(definition.EndEventIndex);

        this.startEventLaunched = false;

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
    }

    private void LaunchEventIFN(int eventIndex, int paramValue = 0)
    {
        // Only positive indices are sent, which makes None (0) a no-op.
        if (eventIndex > 0)
        {
            IDiscoveryRendererService discoveryRenderer = Services.GetService<IDiscoveryRendererService>();
            if (discoveryRenderer != null)
                discoveryRenderer.DiscoveryEvent(eventIndex, paramValue);
        }
    }
}
