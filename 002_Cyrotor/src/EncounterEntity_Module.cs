/// <summary>
/// Module-level entity whose tags build on the ship, flotilla and base chain, then add SameModule
/// or OtherModule for a module reference. Example: another module on the same ship gets Other |
/// SameFlotilla | SameShip | OtherModule, plus a group tag.
/// </summary>
public class EncounterEntity_Module : EncounterEntity_Ship, IEncounterEntityModule, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup {

	public EncounterEntity_Module(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
		: base(encounterEntityGUID, parent) {
	}

	public GameEntityGUID ModuleEncounterGUID { get; protected set; }

	public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity) {
		EncounterEntityTags tags = base.GetEntityTags(referenceEntity);
		if (referenceEntity != null && referenceEntity is IEncounterEntityModule) {
			IEncounterEntityModule module = referenceEntity as IEncounterEntityModule;
			if (module.ModuleEncounterGUID == this.ModuleEncounterGUID) {
				tags |= EncounterEntityTags.SameModule;
			} else {
				tags |= EncounterEntityTags.OtherModule;
			}
		}

		return tags;
	}
}
