using System;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Keeps the planet named by the definition's Index registered as focused in the discovery renderer
/// while the alteration runs, without touching the camera. Start adds it, and Update retries the
/// add while Initializing in case the service was not available yet. Stop removes it before moving
/// to Finished or Ending. The flag changes only after a service call actually ran, so adds and
/// removes stay paired: a repeated Start adds nothing, and a Stop without a prior add removes
/// nothing.
/// </summary>
public class CameraAlteration_Focus : CameraAlteration
{
    private CameraAlterationDefinition_Focus definition;
    private bool focusedPlanetAdded;

    public CameraAlteration_Focus(CameraAlterationDefinition_Focus definition) : base (definition)
    {
        if (definition == null)
            throw new System.ArgumentNullException("definition");

        this.definition = definition;
    }
    
    /// <summary>
    /// Read from the definition on every call, so add and remove use its value at the moment of
    /// each call.
    /// </summary>
    public int Index
    {
        get { return this.definition.Index; }
    }

    public override void Start(double startTime, double endTime, CameraParameters cameraParameters)
    {
        base.Start(startTime, endTime, cameraParameters);

        this.AddFocusedPlanetIFN();
    }

    public override void Stop(bool instant)
    {
        this.RemoveFocusedPlanetIFN();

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

        if (StateCurrent == State.Initializing)
            this.AddFocusedPlanetIFN();
    }
    
    private void AddFocusedPlanetIFN()
    {
        if (!focusedPlanetAdded)
        {
            IDiscoveryRendererService discoveryRenderer = Services.GetService<IDiscoveryRendererService>();
            if (discoveryRenderer != null)
            {
                discoveryRenderer.AddFocusedPlanet(this.Index);
                focusedPlanetAdded = true;
            }
        }
    }

    private void RemoveFocusedPlanetIFN()
    {
        if (focusedPlanetAdded)
        {
            IDiscoveryRendererService discoveryRenderer = Services.GetService<IDiscoveryRendererService>();
            if (discoveryRenderer != null)
            {
                discoveryRenderer.RemoveFocusedPlanet(this.Index);
                focusedPlanetAdded = false;
            }
        }
    }
}
