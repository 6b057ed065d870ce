/// <summary>
/// Carries a group encounter GUID; the flotilla, ship and module interfaces extend it.
/// </summary>
public interface IEncounterEntityGroup
{
	GameEntityGUID GroupEncounterGUID { get; }
}
