/*
 * Plays music events on one layer through a small state machine with Stop, Play, Silence and Pause
 * states. audioMaterials holds the deduplicated source tracks, and playlist is a queue consumed
 * from its front. The owner must call Update regularly. In Play, Update posts the next queued
 * event with an end-of-event callback; OnEventEnded then clears the finished track and starts a
 * random silence, and Update returns to Play once that silence runs out. Insert, Queue and Force
 * edit the queue, stopping the current track where needed.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
	using Time = UnityEngine.Time;
	public class MusicLayer
	{
		private readonly IAudioService audioService;

		private readonly List<AudioMaterial> audioMaterials = new List<AudioMaterial>();

		private readonly List<AudioMaterial> playlist = new List<AudioMaterial>();

		private readonly global::Cyrotor.Utilities.Random random;

		/// <summary>
		/// NaN until a silence first starts; it is read only while in the Silence state.
		/// </summary>
		private float silenceStartTime = float.NaN;

		/// <summary>
		/// Seconds of silence before the next track; -1 means none is pending. With -1, Play from
		/// Pause goes straight to Play, and a running silence ends on the next Update.
		/// </summary>
		private float silenceDuration;

		public int Index
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			set;
		}

		public MusicLayerState State
		{
			get;
			private set;
		}

		public bool IsActive
		{
			get
			{
				return this.State == MusicLayerState.Play || this.State == MusicLayerState.Silence;
			}
		}

		public float MinimumSilenceDurationBetweenTracks
		{
			get;
			set;
		}

		public float MaximumSilenceDurationBetweenTracks
		{
			get;
			set;
		}

		public int TransitionDurationInMilliseconds
		{
			get;
			set;
		}

		public Interop.Wwise.AkCurveInterpolation TransitionCurveInterpolation
		{
			get;
			set;
		}

		public bool Repeat
		{
			get;
			set;
		}

		public bool Shuffle
		{
			get;
			set;
		}

		/// <summary>
		/// In Pause this returns the stored remainder, which may be -1. In Silence, a duration of 5
		/// started at time 10 and read at 12 returns 3. In any other state it returns -1.
		/// </summary>
		public float RemaingSilenceDuration
		{
			get
			{
				if (this.State == MusicLayerState.Pause)
				{
					return this.silenceDuration;
				}
				if (this.State == MusicLayerState.Silence)
				{
					return this.silenceDuration - (Time.time - this.silenceStartTime);
				}
				return -1f;
			}
		}

		public AudioMaterial CurrentlyPlayingMaterial
		{
			get;
			private set;
		}

		public AudioMaterial CurrentlyStopingMaterial
		{
			get;
			private set;
		}
		/// <summary>
		/// While stopped, this exposes the full source list; otherwise it exposes the remaining
		/// queue.
		/// </summary>
		public IEnumerable<AudioMaterial> Playlist
		{
			get
			{
				if (this.State == MusicLayerState.Stop)
				{
					return this.audioMaterials;
				}
				return this.playlist;
			}
		}

		public MusicLayer(int index, string layerName, IAudioService audioService, global::Cyrotor.Utilities.Random random)
		{
			this.Index = index;
			this.Name = layerName;
			this.audioService = audioService;
			this.random = random;
			// A null random is replaced by a new instance, so random is never null afterwards.
			if (this.random == null)
			{
				this.random = new global::Cyrotor.Utilities.Random();
			}
		}

		public void AddTracks(params AudioMaterial[] audioMaterials)
		{
			if (audioMaterials == null)
			{
				return;
			}
			// Null entries are skipped silently, invalid ones with a warning, and duplicates are
			// ignored.
			for (int i = 0; i < audioMaterials.Length; i++)
			{
				AudioMaterial audioMaterial = audioMaterials[i];
				if (!(audioMaterial == null))
				{
					if (!audioMaterial.IsValid)
					{
						Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Can't add track to music layer '{0}' because the material is invalid.", new object[]
						{
							this.Name
						});
					}
					else
					{
						if (!this.audioMaterials.Contains(audioMaterial))
						{
							this.audioMaterials.Add(audioMaterial);
						}
					}
				}
			}
		}

		public void ClearTrackList()
		{
			// Stopping first ends the current event before the lists are emptied.
			this.Stop();
			this.audioMaterials.Clear();
			this.playlist.Clear();
		}

		public void InsertTrackInPlaylist(AudioMaterial audioMaterial)
		{
			if (audioMaterial == null)
			{
				return;
			}
			// The current track is stopped with the layer's transition and parked in
			// CurrentlyStopingMaterial, so its end callback clears that slot instead of starting a
			// silence. Because CurrentlyPlayingMaterial is then null, the next Update in Play
			// posts the inserted track.
			if (this.CurrentlyPlayingMaterial != null)
			{
				if (this.CurrentlyPlayingMaterial.Equals(audioMaterial))
				{
					return;
				}
				this.audioService.ExecuteActionOn2DEvent(this.CurrentlyPlayingMaterial, Interop.Wwise.AkActionOnEventType.Stop, this.TransitionDurationInMilliseconds, this.TransitionCurveInterpolation);
				this.CurrentlyStopingMaterial = this.CurrentlyPlayingMaterial;
				this.CurrentlyPlayingMaterial = null;
			}
			else if (this.playlist.Count > 0 && this.playlist[0].Equals(audioMaterial))
			{
				return;
			}
			// Cancels any pending silence so the inserted track starts without waiting.
			this.silenceDuration = -1f;
			this.playlist.Insert(0, audioMaterial);
		}

		public void QueueTrackInPlaylist(AudioMaterial audioMaterial)
		{
			if (audioMaterial == null)
			{
				return;
			}
			// No duplicate or validity check is made, so the same material may be queued
			// repeatedly.
			this.playlist.Add(audioMaterial);
		}

		public void ForceTrackInPlaylist(AudioMaterial audioMaterial)
		{
			if (audioMaterial == null)
			{
				return;
			}
			if (this.CurrentlyPlayingMaterial != null)
			{
				if (this.CurrentlyPlayingMaterial.Equals(audioMaterial))
				{
					return;
				}
				this.audioService.ExecuteActionOn2DEvent(this.CurrentlyPlayingMaterial, Interop.Wwise.AkActionOnEventType.Stop, this.TransitionDurationInMilliseconds, this.TransitionCurveInterpolation);
				this.CurrentlyStopingMaterial = this.CurrentlyPlayingMaterial;
				this.CurrentlyPlayingMaterial = null;
			}
			else if (this.playlist.Count > 0 && this.playlist[0].Equals(audioMaterial))
			{
				return;
			}
			this.silenceDuration = -1f;
			// Unlike InsertTrackInPlaylist, this drops every queued track.
			this.playlist.Clear();
			this.playlist.Add(audioMaterial);
		}

		public void Play()
		{
			switch (this.State)
			{
				case MusicLayerState.Stop:
					// The queue is filled only when it is empty, so tracks left queued by Stop
					// play first; Update posts the first track.
					this.FillPlaylistIfNecessary();
					this.State = MusicLayerState.Play;
					return;
				case MusicLayerState.Play:
				case MusicLayerState.Silence:
					break;
				case MusicLayerState.Pause:
					if (this.CurrentlyPlayingMaterial != null)
					{
						this.audioService.ExecuteActionOn2DEvent(this.CurrentlyPlayingMaterial, Interop.Wwise.AkActionOnEventType.Resume, this.TransitionDurationInMilliseconds, this.TransitionCurveInterpolation);
						this.State = MusicLayerState.Play;
						return;
					}
					// A silence interrupted by Pause resumes with its remaining time, counted from
					// now.
					if (this.silenceDuration >= 0f)
					{
						this.silenceStartTime = Time.time;
						this.State = MusicLayerState.Silence;
						return;
					}
					this.State = MusicLayerState.Play;
					break;
				default:
					return;
			}
		}

		public void Pause()
		{
			switch (this.State)
			{
				case MusicLayerState.Play:
				{
					Interop.Wwise.AKRESULT aKRESULT;
					if (this.CurrentlyPlayingMaterial != null)
					{
						aKRESULT = this.audioService.ExecuteActionOn2DEvent(this.CurrentlyPlayingMaterial, Interop.Wwise.AkActionOnEventType.Pause, this.TransitionDurationInMilliseconds, this.TransitionCurveInterpolation);
						// A failed pause is only logged; the state still becomes Pause.
						if (aKRESULT != Interop.Wwise.AKRESULT.AK_Success)
						{
							Diagnostics.LogError("Can't pause the event {0}.", new object[]
							{
								this.CurrentlyPlayingMaterial.EventName
							});
						}
					}
					this.silenceDuration = -1f;
					this.State = MusicLayerState.Pause;
					return;
				}
				case MusicLayerState.Silence:
				{
					// A 4-second silence started at 10 and paused at 13 keeps 1 second; Play at 20
					// then ends the silence at 21.
					float elapsedSilence = Time.time - this.silenceStartTime;
					this.silenceDuration -= elapsedSilence;
					this.State = MusicLayerState.Pause;
					return;
				}
				case MusicLayerState.Pause:
					break;
				case MusicLayerState.Stop:
					this.State = MusicLayerState.Pause;
					this.silenceDuration = -1f;
					break;
				default:
					return;
			}
		}

		public void Stop()
		{
			switch (this.State)
			{
				case MusicLayerState.Play:
				case MusicLayerState.Pause:
				case MusicLayerState.Silence:
					// The queue is kept, so a later Play continues from where it stopped.
					this.silenceDuration = -1f;
					if (this.CurrentlyPlayingMaterial != null)
					{
						this.audioService.ExecuteActionOn2DEvent(this.CurrentlyPlayingMaterial, Interop.Wwise.AkActionOnEventType.Stop, this.TransitionDurationInMilliseconds, this.TransitionCurveInterpolation);
						this.CurrentlyStopingMaterial = this.CurrentlyPlayingMaterial;
						this.CurrentlyPlayingMaterial = null;
					}
					this.State = MusicLayerState.Stop;
					break;
				case MusicLayerState.Stop:
					return;
				default:
					return;
			}
		}

		public void Skip()
		{
			switch (this.State)
			{
				case MusicLayerState.Play:
				case MusicLayerState.Pause:
					// Skip leaves CurrentlyPlayingMaterial set. The end callback then clears it
					// and, in Play, starts the usual silence before the next track.
					if (this.CurrentlyPlayingMaterial != null)
					{
						this.audioService.ExecuteActionOn2DEvent(this.CurrentlyPlayingMaterial, Interop.Wwise.AkActionOnEventType.Stop, this.TransitionDurationInMilliseconds, this.TransitionCurveInterpolation);
						return;
					}
					break;
				case MusicLayerState.Silence:
					// Ends the running silence on the next Update.
					this.silenceDuration = -1f;
					return;
				case MusicLayerState.Stop:
					return;
				default:
					break;
			}
		}

		public void Update()
		{
			switch (this.State)
			{
				case MusicLayerState.Play:
					if (this.CurrentlyPlayingMaterial == null)
					{
						AudioMaterial audioMaterial = this.DequeueNextMusic();
						// An empty queue stops the layer when Repeat is off or when there are no
						// source tracks.
						if (audioMaterial == null)
						{
							this.Stop();
							return;
						}
						this.CurrentlyPlayingMaterial = audioMaterial;
						// The layer itself is the cookie, and a playing id of 0 means the post
						// failed.
						uint playingId = this.audioService.Post2DEvent(audioMaterial, Interop.Wwise.AkCallbackType.AK_EndOfEvent, new Interop.Wwise.AkCallbackManager.EventCallback(this.OnEventEnded), this);
						if (playingId == 0u)
						{
							Diagnostics.LogWarning(Diagnostics.Flags.Audio, "The playlist has been stopped because an event failed to be posted.", new object[0]);
							this.CurrentlyPlayingMaterial = null;
							this.Stop();
							return;
						}
					}
					break;
				case MusicLayerState.Silence:
					// When the time is up, the state returns to Play, and the next track is posted
					// on the following Update.
					if (Time.time >= this.silenceStartTime + this.silenceDuration)
					{
						this.State = MusicLayerState.Play;
						return;
					}
					break;
				case MusicLayerState.Pause:
					break;
				default:
					return;
			}
		}

		public void SetFixedSilenceDurationBetweenTracks(float duration)
		{
			if (duration < 0f)
			{
				throw new ArgumentOutOfRangeException("duration");
			}
			// Equal bounds make the random draw in OnEventEnded always yield this value.
			this.MinimumSilenceDurationBetweenTracks = duration;
			this.MaximumSilenceDurationBetweenTracks = duration;
		}

		private void OnEventEnded(object cookie, Interop.Wwise.AkCallbackType callbackType, object info)
		{
			// End-of-event callback from the audio engine. A pending stop is matched first. A
			// material whose EventID is 0 matches any event, and a mismatch is logged and leaves
			// the slot set.
			Interop.Wwise.AkCallbackManager.AkEventCallbackInfo akEventCallbackInfo = (Interop.Wwise.AkCallbackManager.AkEventCallbackInfo)info;
			if (this.CurrentlyStopingMaterial != null)
			{
				if (this.CurrentlyStopingMaterial.EventID != 0u)
				{
					if (this.CurrentlyStopingMaterial.EventID == akEventCallbackInfo.eventID)
					{
						this.CurrentlyStopingMaterial = null;
					}
					else
					{
						Audio.LogWarning("A stop event on a music that is not currently playing has been received ({0}).", new object[]
						{
							this.CurrentlyStopingMaterial.EventName
						});
					}
				}
				else
				{
					this.CurrentlyStopingMaterial = null;
				}
			}
			else
			{
				if (this.CurrentlyPlayingMaterial != null)
				{
					if (this.CurrentlyPlayingMaterial.EventID != 0u)
					{
						if (this.CurrentlyPlayingMaterial.EventID == akEventCallbackInfo.eventID)
						{
							this.CurrentlyPlayingMaterial = null;
						}
						else
						{
							Audio.LogError("A stop event on a music that is not currently playing has been received ({0}).", new object[]
							{
								this.CurrentlyPlayingMaterial.EventName
							});
						}
					}
					else
					{
						this.CurrentlyPlayingMaterial = null;
					}
				}
				else
				{
					Audio.LogWarning("A stop event on a music that is not currently playing has been received.", new object[0]);
				}
				// Reached only when no stop is pending. In Play a silence is drawn between the
				// bounds: min 2, max 6 and NextDouble 0.25 give 2 + 0.25 * 4 = 3 seconds.
				if (this.State == MusicLayerState.Play)
				{
					this.silenceDuration = (float)((double)this.MinimumSilenceDurationBetweenTracks + this.random.NextDouble() * (double)(this.MaximumSilenceDurationBetweenTracks - this.MinimumSilenceDurationBetweenTracks));
					this.silenceStartTime = Time.time;
					this.State = MusicLayerState.Silence;
				}
			}
		}

		private AudioMaterial DequeueNextMusic()
		{
			if (this.playlist.Count == 0)
			{
				// With Repeat on, the source list is copied back in, shuffled if Shuffle is set.
				if (this.Repeat)
				{
					if (this.audioMaterials.Count == 0)
					{
						return null;
					}
					this.FillPlaylistIfNecessary();
				}
				else
				{
					return null;
				}
			}
			AudioMaterial result = this.playlist[0];
			this.playlist.RemoveAt(0);
			return result;
		}

		private void FillPlaylistIfNecessary()
		{
			if (this.playlist.Count > 0)
			{
				return;
			}
			this.playlist.Clear();
			this.playlist.AddRange(this.audioMaterials);
			if (this.Shuffle)
			{
				this.playlist.Shuffle(this.random);
			}
		}
	}
}
