/// <summary>
/// Encounter entity types; Undefined is -1, so the default value is Arena (0).
/// </summary>
public enum EncounterEntityType
{
	Undefined = -1, 
	Arena, 
	EffectArea, 
	Group, 
	Flotilla, 
	Ship, 
	ShipSection, 
	Module, 
	Salvo
}
