/*
 * Names the RTPC update states; Deactivated is 0, so an unset field reads as deactivated.
 */
namespace Cyrotor.Unity.Audio
{
	public enum RTPCUpdateState : int
	{
		Deactivated = 0,
		ForceZero = 1,
		Compute = 2,
	}
}
