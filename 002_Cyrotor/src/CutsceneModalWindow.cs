/*
 * Plays a movie file in a modal window, with an optional input-handling overlay and timed
 * subtitles. ShowWindow stores the path and completion callback, creates the overlay and loads
 * subtitles; playback then starts either directly or through OnBeginShow. The PlayMovie coroutine
 * drives VideoFrame and then AVProMovie when each is set, advancing subtitles by accumulated frame
 * time. The end of playback, or input that nothing else handles, leads to UnloadVideo either
 * directly or through hiding and OnEndHide; UnloadVideo releases the players, resets the audio
 * state, destroys the overlay and runs the callback once.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Video;
using UnityEngine;

public class CutsceneModalWindow : GuiModalWindow
{
	public AgePrimitiveImage SubtitleBackdrop;

	public AgePrimitiveLabel CutsceneSubtitle;

	public AgePrimitiveMovie VideoFrame;

	public AgeTransform OverlayGroup;

	public AgePrimitiveAVProMovie AVProMovie;

	public bool Muted;

	/// <summary>
	/// Number of frames to wait after the AVPro movie loads before hiding the background and
	/// enabling the player.
	/// </summary>
	public int FrameCountBeforeDisplay = 2;

	/// <summary>
	/// The instantiated overlay's handler, which gets input before the window closes the video.
	/// </summary>
	private IInputHandler currentOverlay;

	private string moviePath;

	private bool autoHide;

	private bool muteAll = true;

	/// <summary>
	/// Cleared before it is invoked, so it runs at most once for each ShowWindow call.
	/// </summary>
	protected Action ActionVideoPlaybackComplete { get; private set; }

	/// <summary>
	/// Index of the subtitle on screen; Subtitles.Length means none is shown.
	/// </summary>
	protected int CurrentSubtitleIndex { get; private set; }

	protected bool DisplaySubtitles { get; set; }

	/// <summary>
	/// Index of the subtitle waiting to start; Subtitles.Length means none is waiting.
	/// </summary>
	protected int NextSubtitleIndex { get; private set; }

	protected VideoSubtitle[] Subtitles { get; private set; }

	/// <summary>
	/// Seconds summed from Time.deltaTime since playback started, and compared against the subtitle
	/// times.
	/// </summary>
	private float PlayTime { get; set; }

	/// <summary>
	/// Does nothing when no cursor service is registered; RemoveCursorKeyVideo is its counterpart.
	/// </summary>
	public static void AddCursorKeyVideo()
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.AddKey("Video");
		}
	}

	public static void RemoveCursorKeyVideo()
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.RemoveKey("Video");
		}
	}

	/// <summary>
	/// Returns a weak reference to the overlay, or null when no overlay was made. If the window is
	/// already shown, playback starts here; otherwise showing the window reaches OnBeginShow, which
	/// calls LoadVideo.
	/// </summary>
	public Cyrotor.WeakReference<AgeTransform> ShowWindow(string moviePath, Action actionVideoPlaybackComplete, bool muteAll = true, GameObject overlayPrefab = null, bool autoHide = true, string subtitlesSpecifier = null)
	{
		this.moviePath = moviePath;
		this.ActionVideoPlaybackComplete = actionVideoPlaybackComplete;
		Cyrotor.WeakReference<AgeTransform> result = null;
		if (null != overlayPrefab && null != OverlayGroup)
		{
			AgeTransform overlayTransform = OverlayGroup.InstantiateChild(overlayPrefab, overlayPrefab.name);
			currentOverlay = overlayTransform.GetComponent<IInputHandler>();
			result = new Cyrotor.WeakReference<AgeTransform>(overlayTransform);
		}
		this.muteAll = muteAll;
		this.autoHide = autoHide;
		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		DisplaySubtitles = gameplayOptionsService.DisplaySubtitles;
		InitializeSubtitles(subtitlesSpecifier);
		if (base.Shown)
		{
			LoadVideo();
		}
		else
		{
			Gui.GuiService.ShowWindow(this, false);
		}
		return result;
	}

	/// <summary>
	/// Input the base class doesn't handle goes to the overlay when it can take it. Any other input
	/// ends the video and counts as handled.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		if (base.HandleInput(inputAction))
		{
			return true;
		}
		if (currentOverlay != null && currentOverlay.CanHandleInput())
		{
			return currentOverlay.HandleInput(inputAction);
		}
		if (autoHide)
		{
			Gui.GuiService.HideWindow(this, false);
		}
		else
		{
			UnloadVideo();
		}
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		if (VideoFrame != null)
		{
			VideoFrame.enabled = false;
		}
		if (AVProMovie != null)
		{
			AVProMovie.enabled = false;
		}
		ActionVideoPlaybackComplete = null;
	}

	/// <summary>
	/// When the command line disables video, the window is asked to hide instantly.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		if (EndlessSpace2Application.CommandLineArguments.NoVideo)
		{
			Gui.GuiService.HideWindow(this, true);
		}
		base.OnBeginShow(instant);
		LoadVideo();
	}

	/// <summary>
	/// Hiding always ends in UnloadVideo, so the autoHide paths still release the players and run
	/// the callback.
	/// </summary>
	protected override void OnEndHide()
	{
		base.OnEndHide();
		UnloadVideo();
	}

	/// <summary>
	/// Hook for subclasses, called when either player starts.
	/// </summary>
	protected virtual void OnPlayStarted()
	{
	}

	private void OnVideoPlaybackComplete()
	{
		if (autoHide)
		{
			Gui.GuiService.HideWindow(this, false);
		}
		else
		{
			UnloadVideo();
		}
	}

	/// <summary>
	/// The coroutine is started by name because UnloadVideo stops it with
	/// StopCoroutine("PlayMovie"), and Unity only stops such coroutines by that same string.
	/// </summary>
	private void LoadVideo()
	{
		BackgroundGroup.Visible = true;
		StartCoroutine("PlayMovie");
		if (muteAll)
		{
			IAudioService audioService = Services.GetService<IAudioService>();
			audioService.SetState(2982943478u, 2982943478u);
		}
	}

	private void UnloadVideo()
	{
		BackgroundGroup.Visible = true;
		if (VideoFrame != null)
		{
			VideoFrame.UnloadMovie();
			VideoFrame.enabled = false;
		}
		if (AVProMovie != null)
		{
			AVProMovie.UnloadMovie();
			AVProMovie.enabled = false;
		}
		Subtitles = null;
		CurrentSubtitleIndex = 0;
		DisplaySubtitles = false;
		StopCoroutine("PlayMovie");
		IAudioService audioService = Services.GetService<IAudioService>();
		audioService.SetState(2982943478u, 702482391u);
		if (OverlayGroup != null)
		{
			OverlayGroup.DestroyAllChildren();
		}
		currentOverlay = null;
		if (ActionVideoPlaybackComplete != null)
		{
			// Clearing the property before the call means a callback that calls ShowWindow again
			// keeps its new callback.
			Action tmp = ActionVideoPlaybackComplete;
			ActionVideoPlaybackComplete = null;
			tmp();
		}
	}

	/// <summary>
	/// The subtitle file sits next to the movie. For example, "Intro.ogv" in english gives
	/// "Intro.Subtitles-english.xml", and with specifier "Alt" gives
	/// "Intro.Alt.Subtitles-english.xml". A missing file or service leaves Subtitles null.
	/// </summary>
	private void InitializeSubtitles(string subtitlesSpecifier = null)
	{
		Subtitles = null;
		CurrentSubtitleIndex = 0;
		NextSubtitleIndex = 0;
		if (DisplaySubtitles)
		{
			string language = "english";
			ILocalizationService localizationService = Services.GetService<ILocalizationService>();
			if (localizationService != null && !string.IsNullOrEmpty(localizationService.CurrentLanguage))
			{
				language = localizationService.CurrentLanguage;
			}
			string fileExtension = string.Format(".Subtitles-{0}.xml", language);
			string subtitlesPath = System.IO.Path.ChangeExtension(moviePath, fileExtension);
			if (!string.IsNullOrEmpty(subtitlesSpecifier))
			{
				subtitlesPath = System.IO.Path.ChangeExtension(moviePath, subtitlesSpecifier) + fileExtension;
			}
			if (File.Exists(subtitlesPath))
			{
				ISerializationService serializationService = Services.GetService<ISerializationService>();
				if (serializationService != null)
				{
					XmlSerializer serializer = serializationService.GetXmlSerializer<VideoSubtitles>();
					if (serializer != null)
					{
						using (Stream stream = File.OpenRead(subtitlesPath))
						{
							VideoSubtitles videoSubtitles = serializer.Deserialize(stream) as VideoSubtitles;
							if (videoSubtitles != null && videoSubtitles.Subtitles != null)
							{
								Subtitles = videoSubtitles.Subtitles;
								// Nothing is shown yet, and the first subtitle is queued.
								CurrentSubtitleIndex = videoSubtitles.Subtitles.Length;
								NextSubtitleIndex = 0;
							}
						}
					}
				}
			}
		}
	}

	private IEnumerator PlayMovie()
	{
		CutsceneSubtitle.AgeTransform.Visible = false;
		if (SubtitleBackdrop != null)
		{
			SubtitleBackdrop.AgeTransform.Visible = false;
		}
		if (!string.IsNullOrEmpty(moviePath) && File.Exists(moviePath))
		{
			if (VideoFrame != null)
			{
				// Waits for the load coroutine to finish before checking the texture.
				yield return StartCoroutine(VideoFrame.LoadMovie(moviePath, false, false, false));
				VideoFrame.enabled = true;
				if (VideoFrame.Texture != null)
				{
					MovieTexture movieTexture = VideoFrame.Texture as MovieTexture;
					Gui.AssertNotNull(movieTexture);
					PlayTime = 0f;
					OnPlayStarted();
					Gui.GuiService.HideWindow<LoadingWindow>(false);
					IMouseCursorService mcs = Services.GetService<IMouseCursorService>();
					if (mcs != null)
					{
						mcs.RemoveKey("Loading");
					}
					// Each frame checks the end of the current subtitle, then the start of the
					// queued one. With [0–2 s, 3–5 s]: at 0 s the first shows and the queue
					// empties; after 2 s it hides and index 1 is queued; at 3 s the second shows.
					while (movieTexture.isPlaying)
					{
						PlayTime += Time.deltaTime;
						if (DisplaySubtitles && Subtitles != null)
						{
							if (CurrentSubtitleIndex < Subtitles.Length && Subtitles[CurrentSubtitleIndex].EndTime.TotalSeconds < (double)PlayTime)
							{
								NextSubtitleIndex = CurrentSubtitleIndex + 1;
								CurrentSubtitleIndex = Subtitles.Length;
								CutsceneSubtitle.AgeTransform.Visible = false;
								if (SubtitleBackdrop != null)
								{
									SubtitleBackdrop.AgeTransform.Visible = false;
								}
							}
							if (NextSubtitleIndex < Subtitles.Length && Subtitles[NextSubtitleIndex].StartTime.TotalSeconds <= (double)PlayTime)
							{
								CurrentSubtitleIndex = NextSubtitleIndex;
								CutsceneSubtitle.Text = Subtitles[NextSubtitleIndex].Text;
								CutsceneSubtitle.AgeTransform.Visible = true;
								if (SubtitleBackdrop != null)
								{
									SubtitleBackdrop.AgeTransform.Visible = true;
								}
								NextSubtitleIndex = Subtitles.Length;
							}
						}
						yield return null;
					}
				}
			}
			if (AVProMovie != null)
			{
				yield return StartCoroutine(AVProMovie.LoadMovie(moviePath, false, false, false));
				int frameCount = 0;
				// Waits FrameCountBeforeDisplay frames.
				while (frameCount < FrameCountBeforeDisplay)
				{
					yield return null;
					frameCount++;
				}
				BackgroundGroup.Visible = false;
				AVProMovie.enabled = true;
				if (AVProMovie.IsPlaying)
				{
					PlayTime = 0f;
					OnPlayStarted();
					Gui.GuiService.HideWindow<LoadingWindow>(false);
					IMouseCursorService mcs = Services.GetService<IMouseCursorService>();
					if (mcs != null)
					{
						mcs.RemoveKey("Loading");
					}
					// Loops until the player stops or reports it has finished, with the same
					// subtitle steps as the VideoFrame loop.
					while (AVProMovie.IsPlaying && !AVProMovie.IsFinishedPlaying)
					{
						PlayTime += Time.deltaTime;
						if (DisplaySubtitles && Subtitles != null)
						{
							if (CurrentSubtitleIndex < Subtitles.Length && Subtitles[CurrentSubtitleIndex].EndTime.TotalSeconds < (double)PlayTime)
							{
								NextSubtitleIndex = CurrentSubtitleIndex + 1;
								CurrentSubtitleIndex = Subtitles.Length;
								CutsceneSubtitle.AgeTransform.Visible = false;
								if (SubtitleBackdrop != null)
								{
									SubtitleBackdrop.AgeTransform.Visible = false;
								}
							}
							if (NextSubtitleIndex < Subtitles.Length && Subtitles[NextSubtitleIndex].StartTime.TotalSeconds <= (double)PlayTime)
							{
								CurrentSubtitleIndex = NextSubtitleIndex;
								CutsceneSubtitle.Text = Subtitles[NextSubtitleIndex].Text;
								CutsceneSubtitle.AgeTransform.Visible = true;
								if (SubtitleBackdrop != null)
								{
									SubtitleBackdrop.AgeTransform.Visible = true;
								}
								NextSubtitleIndex = Subtitles.Length;
							}
						}
						yield return null;
					}
				}
			}
		}
		// Also reached at once when the path is empty or the file doesn't exist.
		OnVideoPlaybackComplete();
	}
}
