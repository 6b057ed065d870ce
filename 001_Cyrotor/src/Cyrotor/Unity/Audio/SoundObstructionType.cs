/*
 * Names the obstruction modes; None is equal to NoAttenuation, 0, so the two names compare equal.
 */
namespace Cyrotor.Unity.Audio
{
	public enum SoundObstructionType : int
	{
		NoAttenuation = 0,
		SingleRay = 1,
		MultipleRays = 2,
		None = NoAttenuation,
	}
}
