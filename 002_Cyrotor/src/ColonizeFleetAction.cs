/*
 * Carries out the colonization of a planet by a fleet. The server picks or creates the GUIDs for
 * the new star system, planet, hangar and propaganda entities. When the interior department finds
 * one, it also picks a colony to provide growth through migration. These values travel with the
 * action through binary and attribute serialization, so clients build the colony with the same
 * identifiers. Clients mark the planet as being colonized at initialization; at termination they
 * clear that mark, found an outpost with the colony ship's population and destroy the ship. The
 * action cancels itself if the target planet leaves the entity repository.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using System;
using System.IO;

public class ColonizeFleetAction : FleetActionWithFeedback
{
    public static readonly StaticString ActionDefinitionReference = "ColonizeFleetAction";
    private IGameEntityRepositoryService gameEntityRepositoryService;

    public ColonizeFleetAction(ulong entityActionID, ColonizeFleetActionDefinition definition, Fleet initiator, EntityActionContext_Planet context) : base(entityActionID, definition, initiator, context)
    {
    }

    protected ColonizeFleetAction()
    {
    }

    public EntityActionContext_Planet Context_Planet => Context as EntityActionContext_Planet;
    public GameEntityGUID HangarGUID { get; set; }
    public GameEntityGUID ColonizedStarSystemGUID { get; set; }
    public GameEntityGUID ColonizedPlanetGUID { get; set; }
    public GameEntityGUID PropagandaGUID { get; set; }
    public GameEntityGUID GrowthProviderGUID { get; private set; }
    /// <summary>
    /// Writes the five GUIDs after the base data; Deserialize must read them back in exactly this
    /// order.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write((ulong)HangarGUID);
        writer.Write((ulong)ColonizedStarSystemGUID);
        writer.Write((ulong)ColonizedPlanetGUID);
        writer.Write((ulong)PropagandaGUID);
        writer.Write((ulong)GrowthProviderGUID);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        // The order here mirrors Serialize; changing one without the other assigns every later
        // GUID to the wrong property.
        HangarGUID = reader.ReadUInt64();
        ColonizedStarSystemGUID = reader.ReadUInt64();
        ColonizedPlanetGUID = reader.ReadUInt64();
        PropagandaGUID = reader.ReadUInt64();
        GrowthProviderGUID = reader.ReadUInt64();
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }
        gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        // The subscription lasts until Release so that removing the target planet can cancel the
        // action.
        gameEntityRepositoryService.GameEntityRepositoryChange += GameEntityRepositoryService_GameEntityRepositoryChange;
        return true;
    }

    public override void Release()
    {
        if (gameEntityRepositoryService != null)
        {
            gameEntityRepositoryService.GameEntityRepositoryChange -= GameEntityRepositoryService_GameEntityRepositoryChange;
            gameEntityRepositoryService = null;
        }
        base.Release();
    }

    /// <summary>
    /// Fails when the base initialization fails or when the interior department cannot supply
    /// colonization GUIDs. The growth provider is optional and is set only when a suitable colony
    /// exists for the planet's node.
    /// </summary>
    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }
        Planet planet = Context_Planet.Planet;
        DepartmentOfTheInterior departmentOfTheInterior = Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        if (!departmentOfTheInterior.GetOrGenerateGUIDsForColonization(planet, out var colonizedStarSystemGuid, out var colonizedPlanetGuid, out var hangarGuid, out var propagandaGuid))
        {
            return false;
        }
        ColonizedStarSystemGUID = colonizedStarSystemGuid;
        ColonizedPlanetGUID = colonizedPlanetGuid;
        HangarGUID = hangarGuid;
        PropagandaGUID = propagandaGuid;
        ColonizedStarSystem mostSuitableColonyForOutpostMigration = departmentOfTheInterior.GetMostSuitableColonyForOutpostMigration(planet.StarSystemNode);
        if (mostSuitableColonyForOutpostMigration != null)
        {
            GrowthProviderGUID = mostSuitableColonyForOutpostMigration.GUID;
        }
        return true;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        HangarGUID = serializer.SerializeAttribute("HangarGUID", HangarGUID);
        ColonizedStarSystemGUID = serializer.SerializeAttribute("ColonizedStarSystemGUID", ColonizedStarSystemGUID);
        ColonizedPlanetGUID = serializer.SerializeAttribute("ColonizedPlanetGUID", ColonizedPlanetGUID);
        PropagandaGUID = serializer.SerializeAttribute("PropagandaGUID", PropagandaGUID);
        GrowthProviderGUID = serializer.SerializeAttribute("GrowthProviderGUID", GrowthProviderGUID);
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        // The mark is set for the fleet's empire here and cleared with null in ClientTerminate
        // just before colonizing.
        Context_Planet.Planet.MarkAsBeingColonized(Fleet.Empire);
        Fleet.OnPlanetColonized(Context_Planet.Planet, EstimatedTimeOfDeparture, EstimatedTimeOfArrival);
    }

    protected override void ClientTerminate()
    {
        Game.AssertNotNull(Context_Planet);
        Planet planet = Context_Planet.Planet;
        planet.MarkAsBeingColonized(null);
        ColonizePlanet(planet);
        base.ClientTerminate();
    }

    /// <summary>
    /// Returns false and logs an error when the definition yields no colonizer for the fleet.
    /// Returns false without logging when the interior refuses the colonization. In both cases the
    /// colonizer is kept. On success the system starts in the Outpost state, is linked to the
    /// growth provider if that GUID is valid and both systems resolve, and the colonizer is
    /// destroyed.
    /// </summary>
    protected virtual bool ColonizePlanet(Planet planet)
    {
        Ship colonizer = ((ColonizeFleetActionDefinition)Definition).GetColonizer(Fleet);
        if (colonizer == null)
        {
            Game.LogError("Could not retrieve Colony ship in {0}", Fleet);
            return false;
        }
        DepartmentOfTheInterior departmentOfTheInterior = Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        TransitingPopulation[] populationOnBoard = colonizer.PopulationOnBoard;
        if (!departmentOfTheInterior.ColonizePlanetAndStarSystem(planet, ColonizedStarSystemGUID, ColonizedPlanetGUID, HangarGUID, populationOnBoard, StarSystemState.Outpost, null, ColonizationContext.ColonizationByFleet))
        {
            return false;
        }
        IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(entityRepositoryService);
        if (GrowthProviderGUID.IsValid)
        {
            // A missing new system is logged as an error and a missing provider as a warning;
            // neither stops the colonizer from being destroyed.
            if (entityRepositoryService.TryGetValue<ColonizedStarSystem>(ColonizedStarSystemGUID, out var colonizedStarSystem))
            {
                if (entityRepositoryService.TryGetValue<ColonizedStarSystem>(GrowthProviderGUID, out var growthProvider))
                {
                    colonizedStarSystem.SetColonyWhichProvidesGrowthViaMigration(growthProvider);
                }
                else
                {
                    Game.LogWarning("Could not retrieve entity #{0}", GrowthProviderGUID);
                }
            }
            else
            {
                Game.LogError("Could not retrieve entity #{0}", ColonizedStarSystemGUID);
            }
        }
        DepartmentOfDefense departmentOfDefense = Fleet.Empire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        departmentOfDefense.DestroyShip(colonizer, true, true, true, -1, false);
        return true;
    }

    private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        // Cancels only for the removal of the entity whose GUID matches the context planet.
        if (e.Action == GameEntityRepositoryChangeAction.Remove && Context_Planet != null && (GameEntityGUID)e.GameEntityGuid == Context_Planet.GUID)
        {
            CancelAction();
        }
    }
}
