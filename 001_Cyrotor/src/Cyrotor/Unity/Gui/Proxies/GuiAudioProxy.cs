/*
 * Sends GUI sound requests to the audio service fetched once at construction, dropping events with
 * a null or empty name or an ID of 0.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;

namespace Cyrotor.Unity.Gui.Proxies
{
    /// <summary>
    /// Gui audio proxy will relay all its method calls to an audio service instance.
    /// </summary>
    public class GuiAudioProxy : AgeAudioInterface
    {
        /// <summary>
        /// Fetched once in the constructor; later calls use this instance and do not look the
        /// service up again.
        /// </summary>
        private IAudioService audioService;

        public GuiAudioProxy()
        {
            this.audioService = Services.GetService<IAudioService>();
        }

        public override void PostEvent(StaticString eventName)
        {
            // A null or empty event name posts nothing.
            if (StaticString.IsNullOrEmpty(eventName))
            {
                return;
            }
            this.audioService.Post2DEvent((string)eventName);
        }

        public override void PostEvent(uint eventID)
        {
            // An ID of 0 is treated as no event and posts nothing.
            if (eventID == 0)
            {
                return;
            }
            this.audioService.Post2DEvent(eventID);
        }

        public override void PlayMusic(int layerIndex, StaticString eventName)
        {
            if (StaticString.IsNullOrEmpty(eventName))
            {
                return;
            }
            // Passes PlayMode.Discard to the service for the given layer.
            this.audioService.PlayMusic(layerIndex, (string)eventName, PlayMode.Discard);
        }
    }
}
