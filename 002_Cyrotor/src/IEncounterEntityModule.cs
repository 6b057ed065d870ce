/// <summary>
/// Module-level encounter entity that is also a ship, flotilla and group, with its own GUID.
/// </summary>
public interface IEncounterEntityModule : IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
	GameEntityGUID ModuleEncounterGUID { get; }
}
