/// <summary>
/// Kinds of content a downloadable-content restriction can apply to, where Undefined is the zero
/// value.
/// </summary>
public enum DownloadableContentRestrictionCategory
{
	Undefined, 
	DatabaseElement, 
	Bitmap, 
	Hero, 
	Mapping, 
	HullGuiElement, 
	Faction, 
	FactionAffinity, 
	FactionAffinityMapping, 
	FactionTrait, 
	ShipCustomSkin, 
	Population, 
	PopulationTrait, 
	Anomaly, 
	Setting
}
