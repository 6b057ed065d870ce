/*
 * Makes the entity's facing lag behind its rotation once StartRotationDamping is handled. That
 * event seeds the damped forward vector from the current rotation. Each later Update damps that
 * vector toward the entity's actual forward over about two seconds of scaled time. It then
 * replaces the rotation with a look rotation along the damped vector.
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
using Cyrotor.Unity.Simulation;

public class Alteration_RotationDamping : Alteration
{

    float facingDampingDuration = 2f;
    Vector3 facingDampingVelocity = Vector3.zero;
    Vector3 facingCurrent = Vector3.zero;
    bool isActive = false;

    #region IAlteration

    public override IEnumerator Ignite(AlterationController alterationController)
    {
        yield return base.Ignite(alterationController);
        isActive = false;
    }

    public override EventResponse HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == AlterationController.Events.StartRotationDamping)
        {
            // Seeding from the current forward keeps the first damped frame from snapping.
            facingCurrent = Entity.Rotation * Vector3.forward;
            isActive = true;
        }

        return EventResponse.Pass;
    }

    public override void Update()
    {
        if (!isActive)
        {
            return;
        }

        base.Update();
        float smoothDeltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate * this.AlterationController.DeltaTimeScaleFactor;
        // The explicit scaled delta lets the controller's time factor speed up or slow the lag.
        facingCurrent = Vector3.SmoothDamp(facingCurrent, Entity.Rotation * Vector3.forward, ref facingDampingVelocity, facingDampingDuration, Mathf.Infinity, smoothDeltaTime);
        // Roll in the incoming rotation is discarded because the up hint is always world up.
        Entity.Rotation = Quaternion.LookRotation(facingCurrent, Vector3.up);
    }

    #endregion
}
