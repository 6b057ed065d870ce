/*
 * Owns a squadron's current motion behaviour and swaps it when a new motion intention arrives.
 * UpdateSquadronMotionIntention decodes a motion type, start and end times, a target or match, and
 * a position. It then tries the three BuildMotionBehaviour overloads in turn, entity target first,
 * then match, then position, and keeps the first non-null result. The previous behaviour is
 * interrupted and disposed before the new one starts. Each Update advances the behaviour with
 * scaled smooth delta time and disposes it once it reports finished. Arrival is consumed here
 * without further action.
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

public class Alteration_SquadronMotion : Alteration
{
    GalaxyEncounterModule_Squadron squadron = null;
    /// <summary>
    /// At most one behaviour is held at a time; the field is null when the squadron is idle.
    /// </summary>
    SquadronMotionBehaviour currentMotionBehaviour = null;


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
            // Arrival is stopped here without changing the current behaviour.
            return EventResponse.Stop;
        }
        else if (eventName == AlterationController.Events.UpdateSquadronMotionIntention)
        {
            // registered parameters
            double startTime = 0.0;
            // End stays -1 when slot 2 does not hold a double.
            double endTime = -1.0;
            SquadronMotionIntention.MotionType motionType = SquadronMotionIntention.MotionType.Roaming;
            IGalaxyEncounterEntity target = null;
            GalaxySquadronMatch match = null;
            Vector3 position = Vector3.zero;

            // With fewer than five parameters the current behaviour is left untouched, but the
            // event is still stopped.
            if (parameters.Length >= 5)
            {
                if (parameters[0] is SquadronMotionIntention.MotionType)
                {
                    motionType = (SquadronMotionIntention.MotionType)parameters[0];
                }

                if (parameters[1] is double)
                {
                    startTime = (double)parameters[1];
                }

                if (parameters[2] is double)
                {
                    endTime = (double)parameters[2];
                }

                // Slot 3 holds either an entity target or a match. When it holds an entity, match
                // stays null and only the entity and position overloads can apply.
                if (parameters[3] is IGalaxyEncounterEntity)
                {
                    target = (IGalaxyEncounterEntity)parameters[3];
                }
                else if(parameters[3] is GalaxySquadronMatch)
                {
                    match = (GalaxySquadronMatch)parameters[3];
                }

                if (parameters[4] is Vector3)
                {
                    position = (Vector3)parameters[4];
                }

                // Traced fallbacks: GoTo with an entity yields GoToTarget, and GoTo with a match
                // yields GoToMatch. GoTo with neither uses the position, which is Vector3.zero if
                // slot 4 was not a Vector3. FollowTarget with an entity that lacks
                // ISquadronMotionTarget yields no behaviour.
                SquadronMotionBehaviour motionBehaviour = this.BuildMotionBehaviour(startTime, endTime, motionType, target); // check target first
                if (motionBehaviour == null)
                {
                    motionBehaviour = this.BuildMotionBehaviour(startTime, endTime, motionType, match);
                }
                if (motionBehaviour == null)
                {
                    motionBehaviour = this.BuildMotionBehaviour(startTime, endTime, motionType, position);
                }


                // Interrupt current behaviour
                if (this.currentMotionBehaviour != null)
                {
                    // Interrupt comes before Dispose. If no builder matched, the old behaviour is
                    // still ended and the squadron is left with none.
                    this.currentMotionBehaviour.Interrupt();
                    this.currentMotionBehaviour.Dispose();
                }

                this.currentMotionBehaviour = motionBehaviour;

                if (this.currentMotionBehaviour != null)
                {
                    this.currentMotionBehaviour.Start();
                }
            }
            
            return EventResponse.Stop;
        }

        return EventResponse.Pass;
    }

    public override void Update()
    {
        base.Update();
        if (this.currentMotionBehaviour != null)
        {
            // Uses Unity's smoothDeltaTime directly, scaled by the controller's factor, rather
            // than SmoothDeltaTimeOrFixedFramerate.
            this.currentMotionBehaviour.Update(UnityEngine.Time.smoothDeltaTime * this.AlterationController.DeltaTimeScaleFactor);
            // A finished behaviour is disposed and cleared in the same frame, so the squadron
            // stays idle until the next intention.
            if (this.currentMotionBehaviour.IsFinished)
            {
                this.currentMotionBehaviour.Dispose();
                this.currentMotionBehaviour = null;
            }
        }
    }

    #endregion


    #region Private


    /// <summary>
    /// Entity overload. FollowTarget applies only if the entity implements ISquadronMotionTarget,
    /// while GoTo applies to any entity. A null target or any other type returns null, which sends
    /// the caller on to the match overload.
    /// </summary>
    private SquadronMotionBehaviour BuildMotionBehaviour(double startTime, double endTime, SquadronMotionIntention.MotionType motionType, IGalaxyEncounterEntity target)
    {
        if(target == null)
        {
            return null;
        }

        SquadronMotionBehaviour result = null;
        switch (motionType)
        {
            case SquadronMotionIntention.MotionType.FollowTarget:
                {
                    ISquadronMotionTarget squadronMotionTarget = target as ISquadronMotionTarget;

                    if (squadronMotionTarget != null)
                    {
                        result = new SquadronMotionBehaviour_FollowTarget(squadron, startTime, endTime, squadronMotionTarget);
                    }
                }
                break;
            case SquadronMotionIntention.MotionType.GoTo:
                result = new SquadronMotionBehaviour_GoToTarget(squadron, startTime, endTime, target);
                break;
        }

        return result;
    }

    /// <summary>
    /// Match overload. FollowMatch maps to the Stop behaviour, while MatchAction,
    /// MatchRepositioning and GoTo map to their match behaviours. A null match or any other type
    /// returns null.
    /// </summary>
    private SquadronMotionBehaviour BuildMotionBehaviour(double startTime, double endTime, SquadronMotionIntention.MotionType motionType, GalaxySquadronMatch match)
    {
        if (match == null)
        {
            return null;
        }

        SquadronMotionBehaviour result = null;
        switch (motionType)
        {
            case SquadronMotionIntention.MotionType.FollowMatch:
                result = new SquadronMotionBehaviour_Stop(squadron, startTime, endTime);
                break;
            case SquadronMotionIntention.MotionType.MatchAction:
                result = new SquadronMotionBehaviour_MatchAction(squadron, startTime, endTime, match);
                break;
            case SquadronMotionIntention.MotionType.MatchRepositioning:
                result = new SquadronMotionBehaviour_MatchRepositioning(squadron, startTime, endTime, match);
                break;
            case SquadronMotionIntention.MotionType.GoTo:
                result = new SquadronMotionBehaviour_GoToMatch(squadron, startTime, endTime, match);
                break;
        }

        return result;
    }

    /// <summary>
    /// Last fallback, with no null check since a Vector3 cannot be null. Only GoTo produces a
    /// behaviour here, so e.g. Roaming with any parameters ends with no behaviour at all.
    /// </summary>
    private SquadronMotionBehaviour BuildMotionBehaviour(double startTime, double endTime, SquadronMotionIntention.MotionType motionType, Vector3 destination)
    {
        SquadronMotionBehaviour result = null;
        switch (motionType)
        {
            case SquadronMotionIntention.MotionType.GoTo:
                result = new SquadronMotionBehaviour_GoToPosition(squadron, startTime, endTime, destination);
                break;
        }

        return result;
    }

    #endregion
}
