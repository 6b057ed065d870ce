/// <summary>
/// Adds flotilla-relative tags to the identity and group tags. When the reference entity is also
/// flotilla-level, SameFlotilla is added if its FlotillaEncounterGUID equals this one, otherwise
/// OtherFlotilla. Derived types such as EncounterFlotilla assign that GUID.
/// </summary>
public class EncounterEntity_Flotilla : EncounterEntity, IEncounterEntityFlotilla, IEncounterEntityGroup {

	public EncounterEntity_Flotilla(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
		: base(encounterEntityGUID, parent) {
	}

	public GameEntityGUID FlotillaEncounterGUID { get; protected set; }

	public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity) {
		EncounterEntityTags tags = base.GetEntityTags(referenceEntity);
		if (referenceEntity != null && referenceEntity is IEncounterEntityFlotilla) {
			IEncounterEntityFlotilla flotilla = referenceEntity as IEncounterEntityFlotilla;
			if (flotilla.FlotillaEncounterGUID == this.FlotillaEncounterGUID) {
				tags |= EncounterEntityTags.SameFlotilla;
			} else {
				tags |= EncounterEntityTags.OtherFlotilla;
			}
		}

		return tags;
	}
}
