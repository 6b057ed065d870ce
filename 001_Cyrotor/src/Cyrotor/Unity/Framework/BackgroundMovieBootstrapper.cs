/*
 * Plays a list of movies from StreamingAssets through Unity's WWW and MovieTexture before the
 * inherited scene loading, and serves as the base that the AVPro variants override. Start runs
 * Play to completion and only then runs the Bootstrapper start. Play loads each movie and waits
 * until it is ready. PlayMovie then starts picture and sound, Play waits until the movie ends or
 * the user skips it, and UnloadMovie runs before the next entry. The MovieTexture is shared
 * through BackgroundTexture and MoviePlaybackComplete, which the inherited OnGUI and Play's wait
 * loop read each frame.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    using Debug = UnityEngine.Debug;
    public class BackgroundMovieBootstrapper : BackgroundImageBootstrapper
    {
        [SerializeField]
        protected string[] backgroundMovies;

        /// <summary>
        /// Non-null only between a successful load and UnloadMovie.
        /// </summary>
        private MovieTexture movieTexture;

        protected override Texture BackgroundTexture
        {
            get
            {
                if (movieTexture != null)
                {
                    return movieTexture;
                }

                return null;
            }
        }

        protected virtual bool MoviePlaybackComplete
        {
            get
            {
                if (movieTexture != null)
                {
                    return !movieTexture.isPlaying;
                }

                return true;
            }
        }

        protected virtual void OnApplicationQuit()
        {
            if (movieTexture != null)
            {
                movieTexture = null;
            }
        }

        /// <summary>
        /// Disabling this component destroys its whole GameObject, not just the component.
        /// </summary>
        protected virtual void OnDisable()
        {
            Destroy(gameObject);
        }

        protected virtual IEnumerator Play()
        {
            if (backgroundMovies == null)
            {
                Diagnostics.LogWarning("Therer are no background movies to play, skipping playback.");
                yield break;
            }

            var noVideo = false;
            var commandLineArgs = System.Environment.GetCommandLineArgs();
            foreach (var commandLineArg in commandLineArgs)
            {
                // Either switch anywhere in the process arguments skips all movies.
                noVideo |= commandLineArg.Equals("-nologo");
                noVideo |= commandLineArg.Equals("-novideo");
            }

            if (noVideo)
            {
                UnityEngine.Debug.Log("Either the '-nologo' or '-novideo' command line argument was found, skipping logo videos...");
                yield break;
            }

            for (var index = 0; index < backgroundMovies.Length; ++index)
            {
                var movieName = backgroundMovies[index];

                if (string.IsNullOrEmpty(movieName))
                {
                    continue;
                }

                // Override movie extension for derived class
                if (this.GetType() != typeof(BackgroundMovieBootstrapper))
                {
                    // For example, under a subclass 'intro.mp4' becomes 'intro.ogv', while the
                    // base class itself uses the name as given.
                    movieName = System.IO.Path.ChangeExtension(movieName, ".ogv");
                }

                var moviePath = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, movieName);
                var url = "file:///" + moviePath;

                var www = new WWW(url);

                // Waits one frame at a time until the request finishes.
                while (!www.isDone)
                {
                    yield return null;
                }

                bool videoPlayback = false;

                // An error message, or a result without a movie, leaves videoPlayback false and
                // leads to the failure log below.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Diagnostics.LogError("WWW has raised an error: " + www.error);
                }
                else if (www != null && www.movie != null)
                {
                    Diagnostics.Log("Waiting for movie (name: '{0}') to be ready for playing...", movieName);
                    movieTexture = www.movie;
                    // Polls each frame so playback never starts before the texture is ready.
                    while (!movieTexture.isReadyToPlay)
                    {
                        yield return null;
                    }
                    videoPlayback = true;
                }

                if (videoPlayback)
                {
                    Diagnostics.Log("Starting video playback (movie name: '{0}')...", movieName);

                    PlayMovie();

                    while (!MoviePlaybackComplete)
                    {
                        // Only a click that starts this frame, or a key pressed this frame, skips
                        // the movie; holding the button does not.
                        if (UnityEngine.Input.GetMouseButtonDown(0))
                        {
                            break;
                        }

                        if (UnityEngine.Input.anyKeyDown)
                        {
                            break;
                        }

                        yield return null;
                    }

                    // Waits for the end of the frame before UnloadMovie stops the texture and
                    // audio.
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    Diagnostics.LogError("Playback of movie file (path: '{0}') has failed.", moviePath);
                }

                UnloadMovie();
            }
        }

        protected override IEnumerator Start()
        {
            // All movies finish, or are skipped, before the scene load and the possible
            // self-destruction in Bootstrapper.Start begin.
            yield return StartCoroutine(Play());

            yield return StartCoroutine(base.Start());
        }

        protected virtual void UnloadMovie()
        {
            if (movieTexture != null)
            {
                // Stops the audio source as well, because PlayMovie plays the movie's sound
                // through it separately.
                movieTexture.Stop();
                var audioSource = GetComponent<AudioSource>();
                if (audioSource != null)
                {
                    audioSource.Stop();
                }
                movieTexture = null;
            }
        }

        private void PlayMovie()
        {
            if (movieTexture != null)
            {
                // Adds an AudioListener and an AudioSource to this GameObject if they are absent,
                // so the movie's audio clip can be heard. Both stay on the object after unloading.
                var audioListener = GetComponent<AudioListener>();
                if (audioListener == null)
                {
                    audioListener = gameObject.AddComponent<AudioListener>();
                }

                var audioSource = GetComponent<AudioSource>();
                if (audioSource == null)
                {
                    audioSource = gameObject.AddComponent<AudioSource>();
                }

                movieTexture.Play();

                if (audioSource != null)
                {
                    audioSource.clip = movieTexture.audioClip;
                    audioSource.Play();
                }
            }
        }
    }
}
