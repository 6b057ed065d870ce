/*
 * Service contract that links fleets to missions by GameEntityGUID. The assign call and both
 * unassign overloads report success as a bool, and GetFleetMission looks up a mission by fleet
 * GUID.
 */
using Cyrotor.Unity.Framework;

public interface IFleetMissionManagementService : IService
{
    bool AssignFleet(GameEntityGUID fleetGUID, GameEntityGUID fleetMissionGUID);

    bool UnassignFleet(GameEntityGUID fleetGUID);

    bool UnassignFleet(GameEntityGUID fleetGUID, GameEntityGUID fleetMissionGUID);

    FleetMission GetFleetMission(GameEntityGUID fleetGUID);
}
