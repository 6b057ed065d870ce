/// <summary>
/// AI client states, where None is the zero and default value.
/// </summary>
public enum AIClientState
{
	None, 
	Playing, 
	Sleeping
}
