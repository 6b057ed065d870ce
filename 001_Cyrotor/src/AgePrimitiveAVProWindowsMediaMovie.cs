/*
 * Movie primitive built on the AVPro Windows Media plugin, whose output texture is shown as the
 * primitive's texture. LoadMovie finds or creates the scene's AVProWindowsMediaManager, loading
 * its conversion shaders from Resources and waiting for it to initialise. It then starts the file
 * from the streaming assets folder and sets the volume from the audio options service. Update must
 * pump the player every frame and reports completion by message, while SetDirtyTexture flags the
 * texture once output exists.
 */
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Play a movie full screen, then add the texture from the movie to this widget
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveAVProWindowsMediaMovie : AgePrimitiveMovie
{
    /// <summary>
    /// Passed to StartVideo together with AVProUseBT709 on each load.
    /// </summary>
    public bool AVProAllowNativeFormat = false;
    public bool AVProUseBT709 = false;

    private AVProWindowsMedia moviePlayer;
    private AVProWindowsMediaManager movieManager;

    public bool IsFinishedPlaying
    {
        get
        {
            if (moviePlayer == null)
                return false;

            return moviePlayer.IsFinishedPlaying;
        }
    }

    public bool IsPlaying
    {
        get
        {
            if (moviePlayer == null)
                return false;

            return moviePlayer.IsPlaying;
        }
    }

    public override Texture MainTexture
    {
        get
        {
            if (moviePlayer != null)
                return moviePlayer.OutputTexture;

            return null;
        }
    }

    /// <summary>
    /// Movie Texture is rendered on this frame.
    /// </summary>
    public override Texture Texture
    {
        get
        {
            if (moviePlayer != null)
                return moviePlayer.OutputTexture;

            return null;
        }

        set
        {
            // has to be because of inherited abstract property. moviePlayer.TextureProducer is readonly.
            throw new System.InvalidOperationException();
        }
    }

    public override IEnumerator LoadMovie(string movieName, bool alpha = false, bool looping = true, bool muted = false)
    {
        UnloadMovie();

        if (!string.IsNullOrEmpty(movieName))
        {
            if (movieManager == null)
            {
                // An existing manager in the scene is reused; only a newly created one gets
                // shaders and is waited on.
                movieManager = FindObjectOfType(typeof(AVProWindowsMediaManager)) as AVProWindowsMediaManager;

                if (movieManager == null)
                {
                    GameObject go = new GameObject("[AVProWindowsMedia]");
                    movieManager = go.AddComponent<AVProWindowsMediaManager>();
                    movieManager._shaderBGRA32 = Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_RAW_BGRA2RGBA", typeof(Shader)) as Shader;
                    movieManager._shaderHDYC = Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_HDYC2RGBA", typeof(Shader)) as Shader;
                    movieManager._shaderNV12 = Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_NV12_709", typeof(Shader)) as Shader;
                    movieManager._shaderUYVY = Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_UYVY2RGBA", typeof(Shader)) as Shader;
                    movieManager._shaderYUY2 = Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_YUY22RGBA", typeof(Shader)) as Shader;
                    movieManager._shaderYUY2_709 = Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_YUY27092RGBA", typeof(Shader)) as Shader;
                    movieManager._shaderYVYU = Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_YVYU2RGBA", typeof(Shader)) as Shader;

                    // Yields frames until the new manager reports that it is initialised.
                    while (movieManager.IsInitialized == false)
                    {
                        yield return null;
                    }
                }
            }

            if (moviePlayer == null)
                moviePlayer = new AVProWindowsMedia();

            // Movie names are relative to the streaming assets folder; for example, intro.mp4
            // resolves to that folder joined with intro.mp4.
            string moviePath = Path.Combine(UnityEngine.Application.streamingAssetsPath, movieName);

            // The movie loops only when both the Looping property and the looping argument of this method are true.
            if (moviePlayer.StartVideo(moviePath, Looping && looping, AVProAllowNativeFormat, AVProUseBT709))
            {
                moviePlayer.Play();

                Cyrotor.Unity.Audio.IAudioOptionsService audioService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Audio.IAudioOptionsService>();

                // Without an audio service, the player keeps its default volume. Example: a master
                // volume of 1.3 is clamped to 1.0, and master disabled or muted gives 0.
                if (audioService != null)
                {
                    if (!audioService.MasterEnabled || muted)
                        moviePlayer.Volume = 0.0f;
                    else
                        moviePlayer.Volume = Mathf.Clamp01(audioService.MasterVolume);
                }

                DirtyRenderData = true;
                // Started by name so that UnloadMovie can stop it by the same name.
                StartCoroutine("SetDirtyTexture");
            }
        }
    }

    public override void UnloadMovie()
    {
        if (moviePlayer != null)
        {
            // Disposes the plugin player; the manager object is kept for later loads.
            moviePlayer.Dispose();
            moviePlayer = null;
            StopCoroutine("SetDirtyTexture");
        }
    }

    protected override void Update()
    {
        if (moviePlayer != null)
        {
            // The player only advances when it is updated here each frame.
            moviePlayer.Update(false);

            if (moviePlayer.IsFinishedPlaying)
            {
                // Sent on every frame while finished, not just once; receivers are optional.
                gameObject.SendMessage("OnMoviePlaybackComplete", this, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private IEnumerator SetDirtyTexture()
    {
        // Waits one frame, then until output exists, then raises DirtyTexture so the next
        // UpdateAssetData registers the texture.
        yield return null;

        if (moviePlayer != null)
        {
            while (moviePlayer.OutputTexture == null)
                yield return null;

            DirtyTexture = true;
        }
    }
}
