/*
 * Declares a service that starts lip-sync playback on a LipSync component, from audio materials or
 * StaticString names, and returns a uint sequence id that StopLipSync takes; a stop event carries
 * a uint and a bool.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using RogoDigital.Lipsync;

namespace Cyrotor.Unity.Audio
{
	public interface ILipSyncService : IService
	{
		event Action<uint, bool> OnLipsyncStopped;

		Dictionary<StaticString, LipSyncData> LipSyncDatas { get; }

		uint PlayLipSync(LipSync lipSync, AudioMaterial dialogue, params AudioMaterial[] arguments);

		uint PlayLipSync(LipSync lipSync, StaticString dialogueName, params StaticString[] argumentNames);

		void StopLipSync(LipSync lipSync, uint sequenceId);
	}
}
