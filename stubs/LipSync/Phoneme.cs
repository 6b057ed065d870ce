/*
 * Names ten phoneme groups, with Rest as the last value.
 */
using UnityEngine;

namespace RogoDigital.Lipsync
{
	public enum Phoneme
	{
		AI,
		E,
		U,
		O,
		CDGKNRSThYZ,
		FV,
		L,
		MBP,
		WQ,
		Rest
	}
}
