/*
 * Sets an AudioBank instance at an index, which defaults to 0.
 */
namespace Cyrotor.Unity.Audio
{
	public interface IAudioBankEditorInteraction
	{
		void SetAudioBankInstance(AudioBank instance, int index = 0);
	}
}
