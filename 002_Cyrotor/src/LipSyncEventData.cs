/*
 * Serializable pair of phoneme flags, edited as an enum flag field, and a lip-sync receiver.
 */
using System;
using UnityEngine;

[Serializable]
public struct LipSyncEventData
{
	[EnumFlag]
	[SerializeField]
	public PhonemeFlag Phoneme;

	[SerializeField]
	public LipSyncEventReceiver Receiver;
}
