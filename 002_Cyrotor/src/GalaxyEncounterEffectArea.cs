/*
 * Gives a view to one simulation effect area. Ignite stores the area and its GUID, instantiates
 * the mapped visual with the area's simulation object registered as "EffectArea" in a fresh
 * interpreter context, parents it at the local origin, and then builds the alteration controller.
 * Release drops that controller through the base and clears the area reference.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GalaxyEncounterEffectArea : GalaxyEncounterEntity
{
    private EncounterEffectArea encounterEffectArea;

    public override EncounterEntity EncounterEntity => encounterEffectArea;

    public IEnumerator Ignite(EncounterEffectArea encounterEffectArea)
    {
        // A null area throws before any state changes; a missing mapping service throws after the
        // GUID and area have already been stored.
        if (encounterEffectArea == null)
        {
            throw new ArgumentNullException("encounterEffectArea");
        }

        EncounterEntityGUID = encounterEffectArea.EncounterEntityGUID;
        this.encounterEffectArea = encounterEffectArea;
        IGalaxyEntityMappingService entityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        if (entityMappingService == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The IGalaxyEntityMappingService could not be found...");
        }

        InterpreterContext interpreterContext = new InterpreterContext();
        interpreterContext.Register("EffectArea", this.encounterEffectArea.SimulationObject);
        GameObject visualGameObject = entityMappingService.Instantiate("EncounterEffectArea", this.encounterEffectArea.SimulationObject, interpreterContext);
        // A null visual is tolerated and the alteration controller is still built.
        if (visualGameObject != null)
        {
            visualGameObject.transform.parent = base.transform;
            visualGameObject.transform.localPosition = Vector3.zero;
            visualGameObject.transform.localRotation = Quaternion.identity;
        }

        // Yielding the base coroutine makes Ignite finish only after the alteration controller has
        // ignited.
        yield return BuildAlterationController();
    }

    public override void Release()
    {
        // The base runs first, releasing the alteration controller and resetting target state,
        // before the area reference is cleared.
        base.Release();
        encounterEffectArea = null;
    }
}
