/// <summary>
/// Changes a construction can go through: cancelled, completed, started or bought out.
/// </summary>
public enum ConstructionChangeEventAction
{
	Cancelled, 
	Completed, 
	Started, 
	Buyout
}
