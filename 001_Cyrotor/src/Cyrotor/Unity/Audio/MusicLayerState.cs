/*
 * Names the music layer states; Stopped is another name for Stop, which is 0 and the default.
 */
namespace Cyrotor.Unity.Audio
{
	public enum MusicLayerState : int
	{
		Stop = 0,
		Play = 1,
		Pause = 2,
		Silence = 3,
		Stopped = Stop,
	}
}
