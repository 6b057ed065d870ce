/*
 * Sets an AudioMaterial instance at an index, which defaults to 0.
 */
namespace Cyrotor.Unity.Audio
{
	public interface IAudioMaterialEditorInteraction
	{
		void SetAudioMaterialInstance(AudioMaterial instance, int index = 0);
	}
}
