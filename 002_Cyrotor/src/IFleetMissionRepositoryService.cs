/*
 * Repository of FleetMission objects indexed by GameEntityGUID. It raises a collection-change
 * event and removes entries by GUID.
 */
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IFleetMissionRepositoryService : IService, IRepositoryService<FleetMission>
{
    event CollectionChangeEventHandler OnFleetMissionCollectionChanged;

    FleetMission this[GameEntityGUID guid] { get; }

    void Unregister(GameEntityGUID guid);
}
