/*
 * Plays a list of background movies at startup through the AVPro Windows Media plugin, then lets
 * the inherited start load the next scene. Play first makes sure an AVProWindowsMediaManager
 * exists. If none is found in the scene, it creates one, assigns its conversion shaders and waits
 * for it to initialize. Each movie then gets a new AVProWindowsMedia player, which is started,
 * polled through MoviePlaybackComplete until it ends or the user skips it, and disposed by
 * UnloadMovie. OnRenderObject updates the live player on each render, and the inherited OnGUI
 * draws its OutputTexture. OnApplicationQuit disposes the player and deinitializes the manager.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    using Debug = UnityEngine.Debug;
    using Resources = UnityEngine.Resources;
    public class BackgroundAVProWindowsMediaMovieBootstrapper : BackgroundMovieBootstrapper
    {
        /// <summary>
        /// Passed unchanged to StartVideo for every movie, as is AVProUseBT709.
        /// </summary>
        public bool AVProAllowNativeFormat;
        public bool AVProUseBT709;
        /// <summary>
        /// Created per movie in Play, then disposed and nulled in UnloadMovie, so null means
        /// nothing is playing.
        /// </summary>
        private AVProWindowsMedia moviePlayer;
        /// <summary>
        /// Kept across all movies once found or created. Only OnApplicationQuit deinitializes it,
        /// including a manager that was found in the scene rather than created here.
        /// </summary>
        private AVProWindowsMediaManager movieManager;

        protected override Texture BackgroundTexture
        {
            get
            {
                if (moviePlayer != null)
                {
                    return moviePlayer.OutputTexture;
                }

                return null;
            }
        }

        protected override bool MoviePlaybackComplete
        {
            get
            {
                if (moviePlayer != null)
                {
                    return moviePlayer.IsFinishedPlaying;
                }

                // No player means nothing to wait for, so the loops in Play finish immediately.
                return true;
            }
        }

        protected override void OnApplicationQuit()
        {
            base.OnApplicationQuit();

            if (moviePlayer != null)
            {
                moviePlayer.Dispose();
                moviePlayer = null;
            }

            if (null != movieManager)
            {
                movieManager.Deinit();
                movieManager = null;
            }
        }

        /// <summary>
        /// Calls the player's Update from Unity's render callback for as long as a player exists.
        /// After UnloadMovie nulls the field, this does nothing.
        /// </summary>
        protected void OnRenderObject()
        {
            if (moviePlayer != null)
            {
                moviePlayer.Update(false);
            }
        }

        protected override IEnumerator Play()
        {
            if (backgroundMovies == null)
            {
                Diagnostics.LogWarning("Therer are no background movies to play, skipping playback.");
                yield break;
            }

            var noVideo = false;
            var commandLineArgs = System.Environment.GetCommandLineArgs();
            // Either switch anywhere in the process arguments skips all movies. Unlike the AVPro
            // Video variant, '-flipvideo' is not read here.
            foreach (var commandLineArg in commandLineArgs)
            {
                noVideo |= commandLineArg.Equals("-nologo");
                noVideo |= commandLineArg.Equals("-novideo");
            }

            if (noVideo)
            {
                UnityEngine.Debug.Log(
                    "Either the '-nologo' or '-novideo' command line argument was found, skipping logo videos...");
                yield break;
            }

            if (movieManager == null)
            {
                // An existing manager elsewhere in the scene is reused as it is. Only a newly
                // created one gets shaders assigned and is waited on.
                movieManager =
                    (AVProWindowsMediaManager) FindObjectOfType(typeof(AVProWindowsMediaManager));
                if (movieManager == null)
                {
                    var managerGameObject = new GameObject("[AVProWindowsMedia]");
                    movieManager = managerGameObject.AddComponent<AVProWindowsMediaManager>();
                    // Shaders are loaded from Resources by path. A path that doesn't resolve
                    // leaves that field null, because the as-cast of a null result yields null.
                    movieManager._shaderBGRA32 =
                        UnityEngine.Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_RAW_BGRA2RGBA", typeof(Shader)) as
                            Shader;
                    movieManager._shaderHDYC =
                        UnityEngine.Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_HDYC2RGBA", typeof(Shader)) as
                            Shader;
                    movieManager._shaderNV12 =
                        UnityEngine.Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_NV12_709", typeof(Shader)) as
                            Shader;
                    movieManager._shaderUYVY =
                        UnityEngine.Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_UYVY2RGBA", typeof(Shader)) as
                            Shader;
                    movieManager._shaderYUY2 =
                        UnityEngine.Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_YUY22RGBA", typeof(Shader)) as
                            Shader;
                    movieManager._shaderYUY2_709 =
                        UnityEngine.Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_YUY27092RGBA", typeof(Shader)) as
                            Shader;
                    movieManager._shaderYVYU =
                        UnityEngine.Resources.Load("Shaders/AVProWindowsMedia/AVProWindowsMedia_YUV_YVYU2RGBA", typeof(Shader)) as
                            Shader;

                    // Waits frame by frame until the manager reports it is initialized, so no
                    // player is started before then.
                    while (!movieManager.IsInitialized)
                    {
                        yield return null;
                    }
                }
            }

            for (var index = 0; index < backgroundMovies.Length; ++index)
            {
                var movieName = backgroundMovies[index];
                if (string.IsNullOrEmpty(movieName))
                {
                    continue;
                }

                // Entries are file names under StreamingAssets; for example, 'intro.wmv' becomes
                // '<streamingAssetsPath>/intro.wmv'.
                var moviePath = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, movieName);
                if (moviePlayer == null)
                {
                    moviePlayer = new AVProWindowsMedia();
                }

                // A false return logs the full path and moves on to the next entry without
                // waiting.
                bool videoPlayback = moviePlayer.StartVideo(moviePath, false, AVProAllowNativeFormat, AVProUseBT709);
                if (videoPlayback)
                {
                    Diagnostics.Log("Starting video playback (movie name: '{0}')...", movieName);
                    PlayMovie();
                    // Holding the left mouse button, or pressing any key this frame, ends the wait
                    // and skips to unloading.
                    while (!MoviePlaybackComplete)
                    {
                        if (UnityEngine.Input.GetMouseButton(0))
                        {
                            break;
                        }

                        if (UnityEngine.Input.anyKeyDown)
                        {
                            break;
                        }

                        yield return null;
                    }
                }
                else
                {
                    Diagnostics.LogError("Playback of movie file (path: '{0}') has failed.", moviePath);
                }

                // Runs whether or not StartVideo succeeded, so each iteration starts with no
                // player and creates a new one.
                UnloadMovie();
            }
        }

        protected override void UnloadMovie()
        {
            if (moviePlayer != null)
            {
                moviePlayer.Dispose();
                moviePlayer = null;
            }
        }

        private void PlayMovie()
        {
            if (moviePlayer != null)
            {
                moviePlayer.Play();
            }
        }
    }
}
