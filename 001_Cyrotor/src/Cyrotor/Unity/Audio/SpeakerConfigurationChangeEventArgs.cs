/*
 * Event data carrying the new speaker configuration; the value is set once in the constructor and
 * is read-only afterwards.
 */
using System;

namespace Cyrotor.Unity.Audio
{
	public class SpeakerConfigurationChangeEventArgs : EventArgs
	{
		public SpeakerConfiguration SpeakerConfiguration
		{
			get;
			private set;
		}
		public SpeakerConfigurationChangeEventArgs(SpeakerConfiguration speakerConfiguration)
		{
			this.SpeakerConfiguration = speakerConfiguration;
		}
	}
}
