/*
 * Drives planet-destruction steps from the alteration's lifetime. Start triggers the step named by
 * the definition's EventType on the planet destruction controller service, and Stop ends it.
 * Update feeds MorphPlanet's progress on every call, in any state. No camera offsets are set here.
 * A missing service skips the controller calls but not the state changes.
 */
using System;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Game;

public class CameraAlteration_PlanetDestruction : CameraAlteration
{
    private CameraAlterationDefinition_PlanetDestruction definition;

    public CameraAlteration_PlanetDestruction(CameraAlterationDefinition_PlanetDestruction definition)
        : base(definition)
    {
        if (definition == null)
            throw new System.ArgumentNullException("definition");

        this.definition = definition;
    }

    public override void Start(double startTime, double endTime, CameraParameters cameraParameters)
    {
        base.Start(startTime, endTime, cameraParameters);

        var planetDestructionController = Cyrotor.Unity.Framework.Services.GetService<IPlanetDestructionController>();
        if (planetDestructionController != null)
        {
            // Each type maps to one controller call here. The two impact types differ only in the
            // PlanetDestructionImpactType they pass.
            switch (this.definition.EventType)
            {
                case CameraAlterationDefinition_PlanetDestruction.Type.SpawnWeapon:
                    planetDestructionController.SpawnWeapon();
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.LaunchShot:
                    planetDestructionController.LaunchShot();
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.LaunchImpactOnSolidPlanet:
                    planetDestructionController.LaunchImpact(PlanetDestructionImpactType.SolidPlanet);
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.LaunchImpactOnGasPlanet:
                    planetDestructionController.LaunchImpact(PlanetDestructionImpactType.GasPlanet);
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.MorphPlanet:
                    planetDestructionController.LaunchMorphPlanetToDestroyedPlanet();
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.SwitchPlanet:
                    planetDestructionController.SwitchPlanetToDestroyedPlanet();
                    break;

                default:
                    break;
            }
        }
    }

    public override void Stop(bool instant)
    {
        // Only Finished is skipped, so a second Stop while Ending repeats the controller's stop
        // call.
        if (StateCurrent == State.Finished)
            return;

        base.Stop(instant);

        var planetDestructionController = Cyrotor.Unity.Framework.Services.GetService<IPlanetDestructionController>();
        if (planetDestructionController != null)
        {
            // SpawnWeapon and MorphPlanet have nothing to undo. LaunchShot stops the shot, both
            // impact types stop the impact, and SwitchPlanet restores the planet state.
            switch (this.definition.EventType)
            {
                case CameraAlterationDefinition_PlanetDestruction.Type.SpawnWeapon:
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.LaunchShot:
                    planetDestructionController.StopShot();
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.LaunchImpactOnSolidPlanet:
                case CameraAlterationDefinition_PlanetDestruction.Type.LaunchImpactOnGasPlanet:
                    planetDestructionController.StopImpact();
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.MorphPlanet:
                    break;

                case CameraAlterationDefinition_PlanetDestruction.Type.SwitchPlanet:
                    planetDestructionController.RestorePlanetState();
                    break;

                default:
                    break;
            }
        }
    }

    public override void Update(double currentTime, CameraParameters cameraParameters)
    {
        base.Update(currentTime, cameraParameters);

        if (this.definition.EventType == CameraAlterationDefinition_PlanetDestruction.Type.MorphPlanet)
        {
            var planetDestructionController = Cyrotor.Unity.Framework.Services.GetService<IPlanetDestructionController>();
            if (planetDestructionController != null)
            {
                // Example: start 2, end 6, currentTime 3 gives 1/4 = 0.25. The clamp holds the
                // value at 0 before the start and at 1 after the end.
                float ratio = (float)(currentTime - startTime) / (float)(endTime - startTime);
                ratio = Mathf.Clamp01(ratio);
                planetDestructionController.UpdateDestroyedPlanetMorphing(ratio);
            }
        }
    }
}
