/*
 * Forwards a SquadronAttack event to the squadron as a LaunchAttack call and consumes the event.
 * Ignite binds the entity as the squadron. Each parameter is type-checked on its own: a slot of
 * the wrong type leaves the target null or the time at 0.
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


public class Alteration_SquadronAttack : Alteration
{
    GalaxyEncounterModule_Squadron squadron = null;

    public override IEnumerator Ignite(AlterationController alterationController)
    {
        yield return base.Ignite(alterationController);
        squadron = Entity as GalaxyEncounterModule_Squadron;
        Encounter.AssertNotNull(squadron);
    }

    public override EventResponse HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == AlterationController.Events.SquadronAttack)
        {
            double startTime = 0.0;
            IGalaxyEncounterEntity target = null;
            double endTime = 0.0;
            // With fewer than three parameters no attack is launched, but the event is still
            // stopped.
            if (parameters.Length >= 3)
            {
                if (parameters[0] is IGalaxyEncounterEntity)
                {
                    target = (IGalaxyEncounterEntity)parameters[0];
                }

                if (parameters[1] is double)
                {
                    startTime = (double)parameters[1];
                }

                if (parameters[2] is double)
                {
                    endTime = (double)parameters[2];
                }

                if (endTime <= startTime)
                {
                    // Guarantees a positive window, e.g. start 4.0 with end 3.0, or with a missing
                    // end of 0, becomes 4.0 to 4.1.
                    endTime = startTime + 0.1;
                }

                // The target may still be null here if slot 0 held another type.
                squadron.LaunchAttack(target, startTime, endTime);
            }

            // SquadronAttack is always stopped here; every other event passes.
            return EventResponse.Stop;
        }

        return EventResponse.Pass;
    }
}
