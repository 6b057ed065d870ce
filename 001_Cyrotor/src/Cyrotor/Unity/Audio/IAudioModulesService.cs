/*
 * Sends a named event to the audio modules, either alone or with extra object parameters.
 */
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
	public interface IAudioModulesService : IService
	{
		void SendEventToAudioModules(StaticString eventName);
		void SendEventToAudioModules(StaticString eventName, params object[] parameters);
	}
}
