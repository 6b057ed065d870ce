/*
 * Drives a squadron's arrival sequence. Ignite binds the entity as the squadron. Arrival calls
 * OnPrepareArrival, starts a countdown from the duration in the first parameter, and stops the
 * event. Each Update then subtracts the scaled delta time, calls OnArrived once the countdown
 * reaches zero, and goes idle.
 */
using UnityEngine;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;


public class Alteration_SquadronArrival : Alteration
{
    GalaxyEncounterModule_Squadron squadron = null;
    bool isActive = false;
    /// <summary>
    /// Kept between arrivals. An Arrival without a duration reuses what is left, which is -1
    /// initially or zero or below after a finished countdown, so OnArrived fires on the next
    /// Update.
    /// </summary>
    double arrivalRemainingDuration = -1.0;

    #region IAlteration

    public override IEnumerator Ignite(AlterationController alterationController)
    {
        yield return base.Ignite(alterationController);
        squadron = Entity as GalaxyEncounterModule_Squadron;
        Encounter.AssertNotNull(squadron);
    }

    public override EventResponse HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == AlterationController.Events.Arrival)
        {
            this.isActive = true;

            if (parameters.Length >= 1)
            {
                // Slot 0 must hold a boxed double; any other type makes this cast throw.
                this.arrivalRemainingDuration = (double)parameters[0];
                this.isActive = true;
            }

            squadron.OnPrepareArrival();
            return EventResponse.Stop;
        }

        return EventResponse.Pass;
    }

    public override void Update()
    {
        // base.Update runs on every frame, even while the countdown is idle.
        base.Update();
        if (this.isActive)
        {
            float smoothDeltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate * this.AlterationController.DeltaTimeScaleFactor;
            this.arrivalRemainingDuration -= smoothDeltaTime;
            // The countdown can overshoot below zero by up to one frame's delta; OnArrived is
            // called once and the flag is cleared.
            if (this.arrivalRemainingDuration <= 0.0)
            {
                squadron.OnArrived();
                this.isActive = false;
            }
        }
    }

    #endregion
}
