/*
 * Store of galaxy encounter entities with register, unregister, GUID lookup through TryGetValue,
 * and enumeration of all values. It also holds a separate List of obstacles.
 */
using System.Collections.Generic;

public interface IGalaxyEncounterEntityRepository
{
    List<IGalaxyEncounterObstacle> Obstacles { get; }

    void Register(IGalaxyEncounterEntity instance);

    void Unregister(IGalaxyEncounterEntity instance);

    bool TryGetValue(GameEntityGUID guid, out IGalaxyEncounterEntity encounterEntity);

    IEnumerable<IGalaxyEncounterEntity> GetValues();
}
