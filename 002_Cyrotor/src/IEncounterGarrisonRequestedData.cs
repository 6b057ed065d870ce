/*
 * Per-garrison encounter data: the garrison with its GUID and localized name, the hero and hero
 * ship GUID, and the empire index. It also holds reinforcement, camouflage, lock and involvement
 * flags, a ranking, an estimated escape node, and per-ship data in the IEncounterShipRequestedData
 * shape.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IEncounterGarrisonRequestedData
{
	Garrison Garrison { get; }
	GameEntityGUID GarrisonGUID { get; }
	StaticString GarrisonLocalizedName { get; }
	Hero Hero { get; }
	GameEntityGUID HeroShipGUID { get; }
	int EmpireIndex { get; }
	bool Reinforcement { get; }
	bool IsCamouflaged { get; }
	int Ranking { get; }
	bool FullyLocked { get; }
	bool FullyInvolvedInEncounter { get; }
	GameNode EstimatedEscapeNode { get; }
	IEnumerable<IEncounterShipRequestedData> ShipsData { get; }
}
