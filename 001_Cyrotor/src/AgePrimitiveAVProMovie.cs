/*
 * Movie primitive backed by an AVPro Video MediaPlayer instantiated from a prefab under this
 * object; the player's output texture becomes the primitive's MainTexture. LoadMovie is a
 * coroutine: it drops any previous player, opens the file, hides the transform until the first
 * frame is produced, and starts SetDirtyTexture so the texture is registered once it exists.
 * Update reports completion by message and keeps the volume in step with the audio options
 * service. Video quality changes unload the movie beforehand and play it again afterwards.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Play a movie full screen, then add the texture from the movie to this widget
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveAVProMovie : AgePrimitiveMovie
{
    [FormerlySerializedAs("playerPrefab")]
    public GameObject PlayerPrefab;

    [FormerlySerializedAs("videoLocation")]
    public RenderHeads.Media.AVProVideo.MediaPlayer.FileLocation VideoLocation = RenderHeads.Media.AVProVideo.MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder;

    private RenderHeads.Media.AVProVideo.MediaPlayer moviePlayer;
    /// <summary>
    /// Fetched lazily by SetVolume and kept once found.
    /// </summary>
    private Cyrotor.Unity.Audio.IAudioOptionsService audioManager = null;

    public bool IsFinishedPlaying
    {
        get
        {
            if (moviePlayer == null)
                return false;

            return moviePlayer.Control.IsFinished();
        }
    }

    public bool IsPlaying
    {
        get
        {
            if (moviePlayer == null)
                return false;

            return moviePlayer.Control.IsPlaying();
        }
    }

    public override Texture MainTexture
    {
        get
        {
            if (moviePlayer == null)
                return null;

            // Each read overwrites FlipVertical with the player's need for a vertical flip,
            // replacing any value set from the command line in LoadMovie.
            FlipVertical = moviePlayer.TextureProducer.RequiresVerticalFlip();

            return moviePlayer.TextureProducer.GetTexture();
        }
    }

    /// <summary>
    /// Movie Texture is rendered on this frame.
    /// </summary>
    public override Texture Texture
    {
        get
        {
            return MainTexture;
        }

        set
        {
            // has to be because of inherited abstract property. moviePlayer.TextureProducer is readonly.
            throw new System.InvalidOperationException();
        }
    }

    public override System.Collections.IEnumerator LoadMovie(string moviePath, bool alpha = false, bool looping = true, bool muted = false)
    {
        UnloadMovie();

        var args = System.Environment.GetCommandLineArgs();

        foreach (var arg in args)
        {
            // Any argument equal to -flipvideo sets FlipVertical; the OR keeps an earlier true.
            FlipVertical |= arg.Equals("-flipvideo");
        }

        if (!string.IsNullOrEmpty(moviePath))
        {
            if (moviePlayer == null)
            {
                // UnloadMovie ran above, so moviePlayer is null here and each load makes a new
                // player from PlayerPrefab, parented under this object.
                GameObject obj = Instantiate(PlayerPrefab);
                obj.transform.SetParent(transform);
                moviePlayer = obj.GetComponent(typeof(RenderHeads.Media.AVProVideo.MediaPlayer)) as RenderHeads.Media.AVProVideo.MediaPlayer;
            }

            SetVolume();
            // The transform is hidden while the file opens; if opening fails, it stays hidden.
            AgeTransform.Visible = false;

            if (moviePlayer.OpenVideoFromFile(VideoLocation, moviePath, true))
            {
                moviePlayer.Control.SetLooping(looping);
                moviePlayer.m_Muted = muted;

                this.DirtyRenderData = true;
                // Started by name so that StopCoroutine with the same string in UnloadMovie can
                // stop it.
                StartCoroutine("SetDirtyTexture");

                // Waits for the first decoded frame. The null check ends the wait if UnloadMovie
                // runs in the meantime, and the transform then stays hidden.
                while (moviePlayer != null && moviePlayer.TextureProducer.GetTextureFrameCount() < 1)
                    yield return null;

                if (moviePlayer != null)
                    AgeTransform.Visible = true;
            }
        }

        yield break;
    }

    public override void UnloadMovie()
    {
        if (null != moviePlayer)
        {
            Destroy(moviePlayer.gameObject);
            moviePlayer = null;
            StopCoroutine("SetDirtyTexture");

            AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// Resumes the movie, but it does not change the texture if it was playing previously.
    /// </summary>
    public void ResumeMovie()
    {
        if (moviePlayer != null)
        {
            // An existing player resumes; with none, this falls back to the base PlayMovie.
            moviePlayer.Play();
        }
        else
        {
            PlayMovie();
        }
    }

    /// <summary>
    /// Stops the movie, but does not change the texture.
    /// </summary>
    public void PauseMovie()
    {
        if (moviePlayer != null)
        {
            moviePlayer.Pause();
        }
    }

    protected override void Start()
    {
        Cyrotor.Unity.Video.IVideoOptionsService videoOptionsService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Video.IVideoOptionsService>();
        // Quality changes unload the movie before and play it again after. OnDestroy removes both
        // handlers.
        videoOptionsService.BeforeQualityChange += VideoOptionsService_BeforeQualityChange;
        videoOptionsService.QualityChange += VideoOptionsService_QualityChange;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Cyrotor.Unity.Video.IVideoOptionsService videoOptionsService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Video.IVideoOptionsService>();
        videoOptionsService.BeforeQualityChange -= VideoOptionsService_BeforeQualityChange;
        videoOptionsService.QualityChange -= VideoOptionsService_QualityChange;
    }

    protected override void Update()
    {
        if (moviePlayer == null)
            return;

        if (moviePlayer.Control.IsFinished())
        {
            // Sent on every Update while the player reports finished, not just once; receivers are
            // optional.
            gameObject.SendMessage("OnMoviePlaybackComplete", this, SendMessageOptions.DontRequireReceiver);
        }
        else if (IsPlaying)
        {
            // Re-applied on each playing frame so that changes to the master audio options take
            // effect during playback.
            SetVolume();
        }
    }

    private void VideoOptionsService_BeforeQualityChange(object sender, Cyrotor.Unity.Video.VideoQualityLevelChangeEventArgs e)
    {
        UnloadMovie();
    }

    private void VideoOptionsService_QualityChange(object sender, Cyrotor.Unity.Video.VideoQualityLevelChangeEventArgs e)
    {
        PlayMovie();
    }

    private System.Collections.IEnumerator SetDirtyTexture()
    {
        // Skips one frame, then waits for the player to produce a texture before raising
        // DirtyTexture so the next UpdateAssetData registers it.
        yield return null;

        if (moviePlayer != null)
        {
            while (Texture == null)
                yield return null;

            DirtyTexture = true;
        }
    }

    private void SetVolume()
    {
        if (moviePlayer == null || moviePlayer.Control == null)
            return;

        if (audioManager == null)
            audioManager = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Audio.IAudioOptionsService>();

        if (audioManager == null)
            return;

        // Example: with m_Muted false, master enabled and volume 0.6, audio is unmuted and set to
        // 0.6. If either mute source applies, audio is muted and the volume is left untouched.
        bool audioEnabled = !moviePlayer.m_Muted && audioManager.MasterEnabled;
        moviePlayer.Control.MuteAudio(!audioEnabled);

        if (audioEnabled)
            moviePlayer.Control.SetVolume(audioManager.MasterVolume);
    }
}
