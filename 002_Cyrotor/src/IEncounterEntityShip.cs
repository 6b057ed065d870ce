/// <summary>
/// Ship-level encounter entity that is also a flotilla and group, with its own GUID.
/// </summary>
public interface IEncounterEntityShip : IEncounterEntityFlotilla, IEncounterEntityGroup
{
	GameEntityGUID ShipEncounterGUID { get; }
}
