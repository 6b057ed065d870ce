/*
 * Names the speaker setups; _5_1 is another name for FivePointOne, with the value 2.
 */
namespace Cyrotor.Unity.Audio
{
	public enum SpeakerConfiguration : int
	{
		Mono = 0,
		Stereo = 1,
		FivePointOne = 2,
		_5_1 = FivePointOne,
	}
}
