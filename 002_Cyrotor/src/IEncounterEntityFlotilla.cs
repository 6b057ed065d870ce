/// <summary>
/// Encounter group that also carries a flotilla encounter GUID.
/// </summary>
public interface IEncounterEntityFlotilla : IEncounterEntityGroup
{
	GameEntityGUID FlotillaEncounterGUID { get; }
}
