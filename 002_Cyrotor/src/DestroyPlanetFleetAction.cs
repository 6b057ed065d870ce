/*
 * Destroys a target planet using a fleet. At client initialization DestroyPlanet removes any
 * colony on the planet and applies the first of the definition's descriptor sets that takes
 * effect. It then plays the destruction cutscene for the fleet owner's player when that is
 * enabled, and raises a destroyed event plus warnings to other empires with systems at that node.
 * At finalization the targeting descriptors are removed from the planet and the fleet, and the
 * destruction charge of the first charged ship is refreshed. An action that has gone through
 * attribute serialization is set to wait for termination when it is loaded.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Xna.Simulation;
using StaticString = Cyrotor.StaticString;

public class DestroyPlanetFleetAction : FleetAction
{
    /// <summary>
    /// Set by SerializeAttributes; Load then sets the action to wait for its termination signal.
    /// </summary>
    private bool isObsolete;

    public DestroyPlanetFleetAction(ulong entityActionID, DestroyPlanetFleetActionDefinition definition, Fleet initiator, EntityActionContext_Planet context) : base(entityActionID, definition, initiator, context)
    {
    }

    protected DestroyPlanetFleetAction()
    {
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.isObsolete = true;
    }

    public EntityActionContext_Planet Context_Planet => Context as EntityActionContext_Planet;
    public DestroyPlanetFleetActionDefinition DestroyPlanetFleetActionDefinition => Definition as DestroyPlanetFleetActionDefinition;
    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }
        if (this.isObsolete)
        {
            SetAsWaitingForTerminationSignal();
        }
        return true;
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        DestroyPlanet();
    }

    /// <summary>
    /// Override to cleanup and set descriptor states when planet is destroyed.
    /// </summary>
    protected override void ClientFinalize()
    {
        // Each descriptor is removed only when it exists in the database and its tag is present on
        // the object, so an object without the tag is left unchanged.
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(database);
        SimulationDescriptor simulationDescriptor = null;

        // Clean up planet being flagged for destruction
        Planet planet = this.Context_Planet.Planet;
        if(planet != null)
        {
            // check for targeted for destruction
            if (database.TryGetValue(DestroyPlanetFleetActionDefinition.TargetedForDestructionDescriptorName, out simulationDescriptor))
            {
                if (planet.SimulationObject.Tags.Contains(DestroyPlanetFleetActionDefinition.TargetedForDestructionDescriptorName))
                {
                    planet.SimulationObject.RemoveDescriptor(simulationDescriptor);
                }
            }
        }

        // Clean up fleet starting destroy planet
        if(this.Fleet != null)
        {
            // check for targeting a planet for destruction
            if (database.TryGetValue(DestroyPlanetFleetActionDefinition.TargetingPlanetForDestructionDescriptorName, out simulationDescriptor))
            {
                if (this.Fleet.SimulationObject.Tags.Contains(DestroyPlanetFleetActionDefinition.TargetingPlanetForDestructionDescriptorName))
                {
                    this.Fleet.SimulationObject.RemoveDescriptor(simulationDescriptor);
                }
            }
        }

        // Clean up destruction property changes on each ship
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        if (endTurnService != null)
        {
            // Only the first ship with a charged destruction weapon has its charge refreshed
            // against the current turn; the loop stops after it.
            foreach (Ship ship in this.Fleet.ShipsIncludingHero)
            {
                if (ship.HasAChargedDestructionWeapon())
                {
                    ship.RefreshDestructionCharge(endTurnService.Turn);
                    ship.Refresh(false);
                    break;
                }
            }
        }

        base.ClientFinalize();
    }

    private void DestroyPlanet()
    {
        Planet planet = this.Context_Planet.Planet;
        if (planet != null)
        {
            // Collected before decolonization while the colonies still exist: every non-lost
            // colonized system at the planet's node that belongs to another empire gets a warning.
            List<Empire> empiresToWarn = new List<Empire>();
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            if (colonizedStarSystemRepositoryService != null)
            {
                foreach (ColonizedStarSystem item in colonizedStarSystemRepositoryService.GetValues(planet.StarSystemNode.NodePosition))
                {
                    if (item.State != StarSystemState.Lost && item.Empire != this.Fleet.Empire)
                    {
                        empiresToWarn.Add(item.Empire);
                    }
                }
            }
            bool wasColonized = planet.ColonizedPlanet != null;
            // The owner GUID is 0 when the planet was not colonized; it is read before
            // decolonization changes the planet.
            ulong planetEmpireGuid = (ulong)((!wasColonized) ? 0 : planet.ColonizedPlanet.ColonizedStarSystem.Empire.GUID);
            if (wasColonized)
            {
                ColonizedStarSystem colonizedStarSystem = planet.ColonizedPlanet.ColonizedStarSystem;
                Game.AssertNotNull(colonizedStarSystem);
                // If this was the system's only colonized planet, the whole system goes. An
                // exploited system cancels the mothership attach actions started by its garrison,
                // and any other system is removed along with its planets. Otherwise only this
                // planet is decolonized.
                if (colonizedStarSystem.PlanetsColonized.Count == 1)
                {
                    if (colonizedStarSystem is ExploitedStarSystem exploitedStarSystem)
                    {
                        DepartmentOfLabour departmentOfLabour = exploitedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
                        Game.AssertNotNull(departmentOfLabour);
                        GameEntityGUID mothershipGarrisonGUID = exploitedStarSystem.Mothership.Garrison.GUID;
                        departmentOfLabour.ClientCancelActions((EntityAction match) => match is AttachMothershipFleetAction && match.Initiator.GUID == mothershipGarrisonGUID);
                    }
                    else
                    {
                        DepartmentOfTheInterior departmentOfTheInterior = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
                        Game.AssertNotNull(departmentOfTheInterior);
                        departmentOfTheInterior.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
                    }
                }
                else
                {
                    planet.Decolonize();
                }
            }
            // Type and gameplay type are read before the descriptor sets apply, so the events
            // carry the values read at this point.
            StaticString type = planet.Type;
            StaticString gameplayType = planet.GameplayType;
            DestroyPlanetFleetActionDefinition.SimulationDescriptorSet appliedDescriptorSet = null;
            // Sets are tried in order, and the first one whose ApplyEffects returns true is used.
            // If none applies, an error is logged and the method returns before refreshing or
            // raising any event, after the colony has already been removed.
            for (int i = 0; i < this.DestroyPlanetFleetActionDefinition.DescriptorSets.Length; i++)
            {
                DestroyPlanetFleetActionDefinition.SimulationDescriptorSet descriptorSet = this.DestroyPlanetFleetActionDefinition.DescriptorSets[i];
                if (descriptorSet.ApplyEffects(planet))
                {
                    appliedDescriptorSet = descriptorSet;
                    break;
                }
            }
            if (appliedDescriptorSet == null)
            {
                Game.LogError("Failed to destroy planet {0}", planet);
                return;
            }
            planet.Refresh();
            planet.OnDestructionApplied();
            IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            Game.AssertNotNull(playerControllerRepositoryService);
            Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController);
            // The cutscene plays only where the active player owns the fleet, and only when the
            // option is on and a galaxy entity exists for the planet. The weapon ship is the first
            // ship with CanDestroyPlanets and may stay null.
            if (playerControllerRepositoryService.ActivePlayerController.Empire == this.Fleet.Empire)
            {
                Fleet fleet = this.Fleet;
                Ship dominantWeaponShip = null;
                for (int j = 0; j < fleet.ShipsCount; j++)
                {
                    Ship ship = fleet.Ships[j];
                    if (ship.CanDestroyPlanets())
                    {
                        dominantWeaponShip = ship;
                        break;
                    }
                }
                IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
                Game.AssertNotNull(galaxyEntityFactoryService);
                IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
                Game.AssertNotNull(gameplayOptionsService);
                if (gameplayOptionsService.EnablePlanetDestructionCutscenes && galaxyEntityFactoryService.TryGetValue(planet.GUID, out var element))
                {
                    GalaxyPlanet component = element.GetComponent<GalaxyPlanet>();
                    IViewService viewService = Services.GetService<IViewService>();
                    Game.AssertNotNull(viewService);
                    GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
                    galaxyView.PlayPlanetDestruction(component, dominantWeaponShip);
                    Gui.GuiGameWindowService.DisableNotificationAutoPopupUntilNextGalaxyViewLevelChange();
                }
            }
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            // One destroyed event goes out for the attacking empire, then one warning for each
            // collected empire.
            eventService.Notify(new EventPlanetDestroyed(this.Fleet.Empire, this.Fleet, planet, type, gameplayType, wasColonized, planetEmpireGuid));
            for (int k = 0; k < empiresToWarn.Count; k++)
            {
                eventService.Notify(new EventPlanetDestroyedWarning(empiresToWarn[k], this.Fleet, planet, type));
            }
        }
    }
}
