/*
 * Names the four node states; Running is 0, so an unset State reads as Running.
 */
namespace Cyrotor.Unity.AI.BehaviourTree
{
	public enum State : int
	{
		Running = 0,
		Success = 1,
		Failure = 2,
		FinalSuccess = 3,
	}
}
