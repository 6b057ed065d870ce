/*
 * Plays a list of background movies at startup through an AVPro Video MediaPlayer, one at a time,
 * before the inherited scene loading continues. Play runs from the base class Start. It lazily
 * instantiates PlayerPrefab to get a player, opens each movie, and polls MoviePlaybackComplete
 * until the movie ends or the user clicks or presses a key. UnloadMovie then destroys the player,
 * so the next movie gets a fresh instance. While a movie runs, the inherited OnGUI reads
 * BackgroundTexture every frame, and that getter also refreshes the shared flip flag from the
 * player.
 */
using System.Collections;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Serialization;

namespace Cyrotor.Unity.Framework
{
    using Debug = UnityEngine.Debug;
    public class BackgroundAVProMovieBootstrapper : BackgroundMovieBootstrapper
    {
        /// <summary>
        /// Prefab instantiated whenever a player is needed. It must carry a MediaPlayer component,
        /// or GetComponent returns null and Play fails when it opens the file.
        /// </summary>
        [FormerlySerializedAs("playerPrefab")] public GameObject PlayerPrefab;

        [FormerlySerializedAs("videoLocation")]
        public MediaPlayer.FileLocation VideoLocation = MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder;

        private MediaPlayer moviePlayer;

        protected override Texture BackgroundTexture
        {
            get
            {
                if (moviePlayer == null)
                {
                    return null;
                }

                // Each read overwrites flip with whether the current texture needs a vertical
                // flip, so OnGUI draws it the right way up.
                flip = moviePlayer.TextureProducer.RequiresVerticalFlip();
                return moviePlayer.TextureProducer.GetTexture();
            }
        }

        protected override bool MoviePlaybackComplete
        {
            get
            {
                if (moviePlayer == null)
                {
                    // With no player loaded, playback counts as complete, so waiting loops end at
                    // once.
                    return true;
                }

                return moviePlayer.Control.IsFinished();
            }
        }

        protected override void OnApplicationQuit()
        {
            base.OnApplicationQuit();

            if (null != moviePlayer)
            {
                Destroy(moviePlayer.gameObject);
                moviePlayer = null;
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
            foreach (var commandLineArg in commandLineArgs)
            {
                // Any one of these switches anywhere in the process arguments skips all movies,
                // and '-flipvideo' sets flip.
                noVideo |= commandLineArg.Equals("-nologo");
                noVideo |= commandLineArg.Equals("-novideo");
                flip |= commandLineArg.Equals("-flipvideo");
            }

            if (noVideo)
            {
                UnityEngine.Debug.Log(
                    "Either the '-nologo' or '-novideo' command line argument was found, skipping logo videos...");
                yield break;
            }

            for (var index = 0; index < backgroundMovies.Length; ++index)
            {
                var movieName = backgroundMovies[index];
                if (string.IsNullOrEmpty(movieName))
                {
                    continue;
                }

                if (moviePlayer == null)
                {
                    // Created only when needed. UnloadMovie at the end of each iteration nulls the
                    // field, so every movie that gets this far gets a new instance.
                    var gameObject = Instantiate(PlayerPrefab);
                    moviePlayer = gameObject.GetComponent<MediaPlayer>();
                }

                // The last argument asks the player to start on its own once opened, which is why
                // no separate play call follows.
                if (moviePlayer.OpenVideoFromFile(VideoLocation, movieName, true))
                {
                    Diagnostics.Log("Starting video playback (movie name: '{0}')...", movieName);
                    while (!MoviePlaybackComplete)
                    {
                        // Holding the left mouse button, or any key pressed this frame, skips the
                        // rest of the current movie and moves on to the next entry.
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
                    Diagnostics.LogError("Playback of movie file (path: '{0}') has failed.", movieName);
                }

                // Runs after success and failure alike, so a failed open leaves no player behind.
                UnloadMovie();
            }
        }

        protected override void UnloadMovie()
        {
            if (null != moviePlayer)
            {
                Destroy(moviePlayer.gameObject);
                moviePlayer = null;
            }
        }
    }
}
