/// <summary>
/// Registers and unregisters encounter entities, looks them up by GUID, and generates ulong GUIDs.
/// </summary>
public interface IEncounterEntityRepository
{
	void Register(EncounterEntity instance);
	void Unregister(EncounterEntity instance);
	bool TryGetValue(GameEntityGUID guid, out EncounterEntity encounterEntity);
	ulong GenerateEncounterEntityGUID();
}
