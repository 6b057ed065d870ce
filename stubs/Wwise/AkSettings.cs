// Stand-in for the Wwise integration's settings records and channel configuration, with the fields that
// the game sets before it starts the engine.
namespace Cyrotor.Interop.Wwise
{
	public class AkMemSettings
	{
		public uint uMaxNumPools;
	}

	public class AkStreamMgrSettings
	{
		public uint uMemorySize;
	}

	public class AkDeviceSettings
	{
	}

	public class AkInitSettings
	{
		public uint uDefaultPoolSize;
		public uint uMonitorPoolSize;
		public uint uMonitorQueuePoolSize;
	}

	public class AkPlatformInitSettings
	{
		public uint uLEngineDefaultPoolSize;
		public float fLEngineDefaultPoolRatioThreshold;
	}

	public class AkMusicSettings
	{
	}

	public class AkAudioFormat
	{
		public uint uSampleRate;
	}

	/// <summary>Speaker setups as masks of speaker positions, one bit a speaker.</summary>
	public static class AkSpeakerConfig
	{
		public const uint AK_SPEAKER_FRONT_LEFT = 0x1;
		public const uint AK_SPEAKER_FRONT_RIGHT = 0x2;
		public const uint AK_SPEAKER_FRONT_CENTER = 0x4;
		public const uint AK_SPEAKER_LOW_FREQUENCY = 0x8;
		public const uint AK_SPEAKER_BACK_LEFT = 0x10;
		public const uint AK_SPEAKER_BACK_RIGHT = 0x20;

		public const uint AK_SPEAKER_SETUP_MONO = AK_SPEAKER_FRONT_CENTER;
		public const uint AK_SPEAKER_SETUP_STEREO = AK_SPEAKER_FRONT_LEFT | AK_SPEAKER_FRONT_RIGHT;
		public const uint AK_SPEAKER_SETUP_5POINT1 = AK_SPEAKER_SETUP_STEREO | AK_SPEAKER_FRONT_CENTER | AK_SPEAKER_LOW_FREQUENCY | AK_SPEAKER_BACK_LEFT | AK_SPEAKER_BACK_RIGHT;
	}

	/// <summary>A channel configuration: the speakers in use and how many they are.</summary>
	public class AkChannelConfig
	{
		public uint uNumChannels;
		public uint uChannelMask;

		public void SetStandard(uint channelMask)
		{
			this.uChannelMask = channelMask;
			this.uNumChannels = 0;
			for (uint mask = channelMask; mask != 0; mask &= mask - 1)
			{
				this.uNumChannels++;
			}
		}
	}
}
