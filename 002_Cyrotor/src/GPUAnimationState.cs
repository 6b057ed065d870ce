/// <summary>
/// States of a GPU animation, where Unknown is the zero value.
/// </summary>
public enum GPUAnimationState
{
	Unknown, 
	Running, 
	Success, 
	Failure
}
