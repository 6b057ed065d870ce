/*
 * Adds a wandering positional jitter to the entity once it has arrived. Ignite leaves the effect
 * off, and the Arrival event switches it on. From then on, each Update picks a new random target
 * offset inside a sphere of radius 0.75 every 1.5 to 2.75 seconds of game time. It eases the
 * current offset toward that target with SmoothDamp, then rotates the eased offset into the
 * entity's local frame and adds it to the entity's position.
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

public class Alteration_PositionDisruption : Alteration
{

    /// <summary>
    /// Radius of the random target offset. The field is static, so every instance shares it.
    /// </summary>
    static float offsetDisruptionDistanceMax = 0.75f;

    float offsetDisrutionDampingDuration = 3f;
    /// <summary>
    /// Game time at which the next target offset is drawn. Arrival sets it first.
    /// </summary>
    double offsetDisruptionNextTime;
    Vector3 offsetDisruptionDampingVelocity = Vector3.zero;
    Vector3 offsetDisruptionCurrent = Vector3.zero;
    Vector3 offsetDisruptionWanted = Vector3.zero;
    bool isActive = false;

    #region IAlteration

    public override IEnumerator Ignite(AlterationController alterationController)
    {
        yield return base.Ignite(alterationController);
        isActive = false;
    }

    public override EventResponse HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == AlterationController.Events.Arrival)
        {
            // Delays the first draw by 1.5 to 2.75 s. Until then wanted and current both stay
            // zero, so UpdateOffsetDisruption takes the snap branch and the entity is not moved.
            offsetDisruptionNextTime = Game.Time + UnityEngine.Random.Range(1.5f, 2.75f);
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

        UpdateOffsetDisruption();
        // The rotation turns the local offset into world space. The result is added to whatever
        // position the entity holds on this Update.
        Entity.Position = Entity.Position + Entity.Rotation * offsetDisruptionCurrent;
    }

    #endregion

    private void UpdateOffsetDisruption()
    {
        double gameTime = Game.Time;
        if (offsetDisruptionNextTime <= gameTime)
        {
            offsetDisruptionWanted = UnityEngine.Random.insideUnitSphere;
            offsetDisruptionWanted *= offsetDisruptionDistanceMax;
            offsetDisruptionNextTime = gameTime + (float)UnityEngine.Random.Range(1.5f, 2.75f);
        }
        else if (Vector3.Distance(offsetDisruptionWanted, offsetDisruptionCurrent) < 0.001f)
        {
            // Once current is within 0.001 of wanted, it is snapped exactly and the velocity is
            // zeroed. Damping then idles until the next draw and restarts from rest.
            offsetDisruptionCurrent = offsetDisruptionWanted;
            offsetDisruptionDampingVelocity = Vector3.zero;
            return;
        }

        // No delta time is passed, so Unity's own frame delta drives this damping and the
        // controller's DeltaTimeScaleFactor is not applied.
        offsetDisruptionCurrent = Vector3.SmoothDamp(offsetDisruptionCurrent, offsetDisruptionWanted, ref offsetDisruptionDampingVelocity, offsetDisrutionDampingDuration);
    }
}
