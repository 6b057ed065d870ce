/*
 * Bit flags for phoneme groups, one bit each, so several can combine in one value.
 */
using System;

[Flags]
public enum PhonemeFlag
{
	AI = 1,
	E = 2,
	U = 4,
	O = 8,
	CDGKNRSThYZ = 16,
	FV = 32,
	L = 64,
	MBP = 128,
	WQ = 256,
	Rest = 512
}
