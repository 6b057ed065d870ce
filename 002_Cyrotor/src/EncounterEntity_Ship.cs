/// <summary>
/// Ship-level entity that takes the flotilla and base tags, then adds SameShip or OtherShip when
/// the reference is also ship-level. The comparison uses ShipEncounterGUID, which derived types
/// assign.
/// </summary>
public class EncounterEntity_Ship : EncounterEntity_Flotilla, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup {

	public EncounterEntity_Ship(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
		: base(encounterEntityGUID, parent) {
	}

	public GameEntityGUID ShipEncounterGUID { get; protected set; }

	public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity) {
		EncounterEntityTags tags = base.GetEntityTags(referenceEntity);
		if (referenceEntity != null && referenceEntity is IEncounterEntityShip) {
			IEncounterEntityShip ship = referenceEntity as IEncounterEntityShip;
			if (ship.ShipEncounterGUID == this.ShipEncounterGUID) {
				tags |= EncounterEntityTags.SameShip;
			} else {
				tags |= EncounterEntityTags.OtherShip;
			}
		}

		return tags;
	}
}
