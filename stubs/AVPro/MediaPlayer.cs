// Stand-in for AVPro Video's MediaPlayer component (RenderHeads.Media.AVProVideo), as on a machine without its
// native decoder: no file opens, so nothing is loaded, nothing plays or finishes and no frame is produced.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public bool m_Muted;

        private readonly MediaControl control = new MediaControl();

        private readonly MediaTextureProducer textureProducer = new MediaTextureProducer();

        public enum FileLocation
        {
            RelativeToStreamingAssetsFolder,
        }

        public MediaControl Control
        {
            get { return this.control; }
        }

        public MediaTextureProducer TextureProducer
        {
            get { return this.textureProducer; }
        }

        /// <summary>
        /// There is no decoder to open the file with, so the open fails and the player stays empty.
        /// </summary>
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay)
        {
            return false;
        }

        public void Play()
        {
            // With no media open there is nothing to play.
        }

        public void Pause()
        {
            // With no media open there is nothing to pause.
        }
    }

    /// <summary>
    /// The playback control of a player with no media open: it is neither playing nor finished, and settings
    /// have nothing to act on.
    /// </summary>
    public class MediaControl
    {
        public bool IsPlaying()
        {
            return false;
        }

        public bool IsFinished()
        {
            return false;
        }

        public void SetLooping(bool looping)
        {
        }

        public void MuteAudio(bool muted)
        {
        }

        public void SetVolume(float volume)
        {
        }
    }

    /// <summary>
    /// The frame output of a player with no media open: no frame has been produced, so there is no texture.
    /// </summary>
    public class MediaTextureProducer
    {
        public Texture GetTexture()
        {
            return null;
        }

        public bool RequiresVerticalFlip()
        {
            return false;
        }

        public int GetTextureFrameCount()
        {
            return 0;
        }
    }
}
