/*
 * Connects a squadron to meta-formations. JoinMetaFormation reads an entity, a role and an active
 * flag, then registers the squadron in the meta-formation that entity owns. LeaveMetaFormation
 * removes the squadron from its meta-formation. Both events are stopped here and every other event
 * passes.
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


public class Alteration_SquadronFormation : Alteration
{
    GalaxyEncounterModule_Squadron squadron = null;

    #region IAlteration

    public override IEnumerator Ignite(AlterationController alterationController)
    {
        yield return base.Ignite(alterationController);
        squadron = Entity as GalaxyEncounterModule_Squadron;
        Encounter.AssertNotNull(squadron);
    }

    public override EventResponse HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == AlterationController.Events.JoinMetaFormation)
        {
            IGalaxyEncounterEntity metaFormation = null;
            // Slots of the wrong type fall back to these defaults: role Undefined and not active.
            SquadronMetaFormationRole squadronMetaFormationRole = SquadronMetaFormationRole.Undefined;
            bool active = false;

            if (parameters.Length >= 3)
            {
                if (parameters[0] is IGalaxyEncounterEntity)
                {
                    metaFormation = (IGalaxyEncounterEntity)parameters[0];
                }

                if (parameters[1] is SquadronMetaFormationRole)
                {
                    squadronMetaFormationRole = (SquadronMetaFormationRole)parameters[1];
                }

                if (parameters[2] is bool)
                {
                    active = (bool)parameters[2];
                }
            }

            // Without an entity in slot 0, including when fewer than three parameters arrive, the
            // join is skipped but the event is still stopped.
            if (metaFormation != null)
            {
                // The squadron joins the formation owned by the entity, not the entity itself.
                this.squadron.RegisterInMetaFormation(metaFormation.OwnedMetaFormation, squadronMetaFormationRole, active);
            }

            return EventResponse.Stop;
        }
        else if (eventName == AlterationController.Events.LeaveMetaFormation)
        {
            // Called on every LeaveMetaFormation event, with no check that a join happened first.
            this.squadron.LeaveMetaFormation();
            return EventResponse.Stop;
        }

        return EventResponse.Pass;
    }

    #endregion
}
