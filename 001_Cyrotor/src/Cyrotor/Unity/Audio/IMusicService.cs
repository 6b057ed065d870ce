/*
 * Plays music on layers addressed by an int index.
 */
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
	public interface IMusicService : IService
	{
		MusicLayer GetOrCreateMusicLayer(int layerIndex, string layerName);
		/// <summary>
		/// playMode defaults to Insert, which has the value 1; Queue is 0.
		/// </summary>
		void PlayMusic(int layerIndex, AudioMaterial musicTrack, PlayMode playMode = PlayMode.Insert);
		void PlayMusic(int layerIndex, string musicTrackEventName, PlayMode playMode = PlayMode.Insert);
		void StartMusicLayer(int layerIndex);
		void StopMusicLayer(int layerIndex);
		void StopAllMusicLayers();
	}
}
