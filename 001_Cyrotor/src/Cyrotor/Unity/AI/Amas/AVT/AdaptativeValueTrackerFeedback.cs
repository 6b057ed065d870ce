/*
 * Names the three feedbacks that AdjustValue and GetValueIf take; Greater is 0, so an unset field
 * reads as Greater.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public enum AdaptativeValueTrackerFeedback : int
	{
		Greater = 0,
		Lower = 1,
		Good = 2,
	}
}
