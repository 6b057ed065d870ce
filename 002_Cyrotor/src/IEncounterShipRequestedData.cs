/*
 * Per-ship encounter data: GUID, ship, empire, design, camouflaged design GUID and owning garrison
 * GUID. It also holds involvement, activity, lock, reinforcement and camouflage flags, a ranking,
 * the index in the garrison, a status and a level name. A float property value can be looked up by
 * StaticString name.
 */
using Cyrotor;

public interface IEncounterShipRequestedData
{
	GameEntityGUID ShipGUID { get; }
	Ship Ship { get; }
	Empire Empire { get; }
	ShipDesign ShipDesign { get; }
	GameEntityGUID CamouflagedShipDesignGUID { get; }
	GameEntityGUID GarrisonGUID { get; }
	bool InvolvedInEncounter { get; }
	bool ActiveInEncounter { get; }
	bool Locked { get; }
	bool Reinforcement { get; }
	bool IsCamouflaged { get; }
	int Ranking { get; }
	int IndexInGarrison { get; }
	EncounterEntityStatus Status { get; }
	StaticString LevelName { get; }
	float GetPropertyValue(StaticString propertyName);
}
