/*
 * Banks the entity around its forward axis according to how far it moved sideways since the last
 * frame. Arrival resets the roll state and records the starting position. When Arrival carries a
 * duration, it also pauses the effect for that duration plus half a second.
 * ResetRollAlterationParameters retunes the gain, the inversion and the damping time, and
 * Destruction or Deactivation turns the effect off. While active and not paused, each Update turns
 * the sideways displacement into a wanted roll, damps the current roll toward it, and adds the
 * result to the entity's Z euler angle.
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

public class Alteration_RollUpdate : Alteration
{
    float rollDampingDuration = 3f;

    Vector3 lastPosition;

    /// <summary>
    /// Gain from clamped sideways displacement to roll in degrees. An alignment of ±1 asks for
    /// ±900.
    /// </summary>
    float rollCyrotor = 900f;
    float rollCurrent = 0f;
    float rollDampingVelocity = 0f;

    /// <summary>
    /// Flips the sign of the alignment so the entity banks the other way.
    /// </summary>
    bool isInverted = false;
    bool isActive = false;
    bool isPaused = false;
    float pauseRemainingDuration = 0f;

    #region IAlteration

    public override IEnumerator Ignite(AlterationController alterationController)
    {
        yield return base.Ignite(alterationController);
        isActive = false;
        isPaused = false;
    }

    public override EventResponse HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == AlterationController.Events.Arrival)
        {
            if (parameters.Length >= 1)
            {
                // Slot 0 must hold a boxed double here; any other type makes this unboxing cast
                // throw.
                double duration = (double)parameters[0];
                // Half a second is added to the given duration, e.g. 2.0 pauses the roll for 2.5 s
                // of scaled time.
                PauseFor((float)duration + 0.5f);
            }
            // Every arrival restarts the roll and its damping velocity from zero.
            rollCurrent = 0f;
            rollDampingVelocity = 0f;
            lastPosition = Entity.Position;
            isActive = true;
        }
        else if (eventName == AlterationController.Events.ResetRollAlterationParameters)
        {
            if (parameters.Length >= 1)
            {
                // Accepted layouts: float cyrotor or bool inverted in slot 0, optional bool
                // inverted in slot 1, optional float damping duration in slot 2.
                if (parameters[0] is float)
                {
                    rollCyrotor = (float)parameters[0];
                }
                else if (parameters[0] is bool)
                {
                    isInverted = (bool)parameters[0];
                }

                // A bool in slot 1 overrides any bool taken from slot 0, so slot 0 can carry the
                // gain while slot 1 sets the inversion.
                if (parameters.Length >= 2)
                {
                    if (parameters[1] is bool)
                    {
                        isInverted = (bool)parameters[1];
                    }

                    if (parameters.Length >= 3 && parameters[2] is float)
                    {
                        // Damping duration is only read when slot 2 is a float; other types leave
                        // the previous value.
                        rollDampingDuration = (float)parameters[2];
                    }
                }
            }
        }
        else if (eventName == AlterationController.Events.Destruction || eventName == AlterationController.Events.Deactivation)
        {
            // Only the active flag is cleared; pause, roll and parameters are kept until the next
            // Arrival.
            isActive = false;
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

        float smoothDeltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
        if (isPaused)
        {
            // The pause counts down in scaled time, using the same scaled delta as the damping
            // below.
            pauseRemainingDuration -= smoothDeltaTime * this.AlterationController.DeltaTimeScaleFactor;
            if (pauseRemainingDuration <= 0f)
            {
                pauseRemainingDuration = 0f;
                isPaused = false;
            }
            else
            {
                // A still-running pause returns before the roll is applied, so the entity is left
                // unrolled by this alteration for that frame.
                return;
            }
        }

        if (!isPaused)
        {
            // Velocity based
            Vector3 velocity = Entity.Position - lastPosition;
            float alignmentSign = 1f;
            if (isInverted)
            {
                alignmentSign = -1f;
            }
            // Velocity is displacement per frame, not per second: 0.02 units of rightward movement
            // gives alignment 0.02 and a target of 18 degrees at cyrotor 900.
            float alignment = alignmentSign * Vector3.Dot(velocity, Entity.Rotation * Vector3.right );
            // Clamping keeps the wanted roll within ±rollCyrotor.
            alignment = Mathf.Clamp(alignment, -1f, 1f);
            float rollWanted = rollCyrotor * alignment;
            // Max speed is unbounded, and the explicit scaled delta lets the controller's time
            // factor speed up or slow the damping.
            rollCurrent = Mathf.SmoothDamp(rollCurrent, rollWanted, ref rollDampingVelocity, rollDampingDuration, Mathf.Infinity, Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate * this.AlterationController.DeltaTimeScaleFactor);
        }

        Vector3 newRotation = new Vector3(0f, 0f, rollCurrent);
        Vector3 currentRotation = Entity.Rotation.eulerAngles;
        // The damped roll is added to the existing Z angle on every Update, so it acts as a
        // per-frame increment and not as an absolute bank angle.
        currentRotation += newRotation;
        Entity.Rotation = Quaternion.Euler(currentRotation);

        // lastPosition is not refreshed while paused, so the first unpaused frame measures
        // movement since arrival; the clamp bounds that to full cyrotor.
        lastPosition = Entity.Position;
    }

    #endregion

    /// <summary>
    /// Starts or restarts the pause with the full duration; Update does the countdown.
    /// </summary>
    private void PauseFor(float duration)
    {
        isPaused = true;
        pauseRemainingDuration = duration;
    }
}
