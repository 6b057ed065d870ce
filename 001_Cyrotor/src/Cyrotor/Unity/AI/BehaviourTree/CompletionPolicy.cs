/*
 * Names two completion policies; Any is 0, so an unset policy reads as Any.
 */
namespace Cyrotor.Unity.AI.BehaviourTree
{
	public enum CompletionPolicy : int
	{
		Any = 0,
		All = 1,
	}
}
