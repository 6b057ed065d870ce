/*
 * Holds the audio settings: enable flags, volumes and other options. Most of them carry an option
 * attribute that gives the control type, a priority and a range. An event is declared for changes
 * to the speaker configuration.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

namespace Cyrotor.Unity.Audio
{
	public interface IAudioOptionsService : IService
	{
		event EventHandler<SpeakerConfigurationChangeEventArgs> OnSpeakerConfigurationChange;
		bool IsAudioSettingsServiceAvailable { get; }
		bool MasterEnabled { get; set; }
		/// <summary>
		/// Each volume slider runs from 0 to 1 in steps of 0.01, which gives 101 positions, and
		/// defaults to 1; the priorities go up by 10 across the four volumes.
		/// </summary>
		[OptionTypeSlider("MasterVolume", Priority = 11, MinValue = 0f, MaxValue = 1f, Default = 1f, Increment = 0.01f)]
		float MasterVolume { get; set; }
		bool MusicEnabled { get; set; }
		[OptionTypeSlider("MusicVolume", Priority = 21, MinValue = 0f, MaxValue = 1f, Default = 1f, Increment = 0.01f)]
		float MusicVolume { get; set; }
		bool SFXEnabled { get; set; }
		[OptionTypeSlider("SFXVolume", Priority = 31, MinValue = 0f, MaxValue = 1f, Default = 1f, Increment = 0.01f)]
		float SFXVolume { get; set; }
		bool GUIEnabled { get; set; }
		[OptionTypeSlider("GUIVolume", Priority = 41, MinValue = 0f, MaxValue = 1f, Default = 1f, Increment = 0.01f)]
		float GUIVolume { get; set; }
		[OptionTypeToggle("MuteWhenLostFocus", Priority = 50)]
		bool MuteWhenLostFocus { get; set; }
		/// <summary>
		/// Runs from 0 to 200 in steps of 10, which gives 21 positions; the default of 120 sits 12
		/// steps up.
		/// </summary>
		[OptionTypeSlider("MusicIntervalDuration", Priority = 60, MinValue = 0f, MaxValue = 200f, Default = 120f, Increment = 10f)]
		float MusicIntervalDuration { get; set; }
		[OptionTypeToggle("HeadphoneMode", Priority = 70)]
		bool HeadphoneMode { get; set; }
		/// <summary>
		/// The list Mono,Stereo,FivePointOne names SpeakerConfiguration's members in value order 0,
		/// 1, 2.
		/// </summary>
		[OptionTypeDropList("SpeakerConfiguration", "Mono,Stereo,FivePointOne", Priority = 80, Latent = false)]
		SpeakerConfiguration SpeakerConfiguration { get; set; }
	}
}
