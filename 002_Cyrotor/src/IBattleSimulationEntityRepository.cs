/// <summary>
/// Registry of battle simulation entities, with register and unregister, a Try-pattern lookup by
/// GameEntityGUID, and a generator of ulong encounter entity GUIDs.
/// </summary>
public interface IBattleSimulationEntityRepository
{
	void Register(IBattleSimulationEntity instance);

	void Unregister(IBattleSimulationEntity instance);

	bool TryGetValue(GameEntityGUID guid, out IBattleSimulationEntity battleSimulationEntity);

	ulong GenerateEncounterEntityGUID();
}
