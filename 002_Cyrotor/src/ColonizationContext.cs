/// <summary>
/// Ways a colony can come about, where None is the zero value.
/// </summary>
public enum ColonizationContext
{
	None, 
	ColonizationByFleet, 
	ColonizationByImprovement, 
	OutpostTransfer, 
	Quest, 
	Home, 
	ManualHome
}
