/*
 * Bit flags for matching encounter entities, with one bit per tag from Me (1) to MyMainTarget
 * (0x40000), so tags combine freely and None is zero.
 */
using System;

[Flags]
public enum EncounterEntityTags
{
	None = 0, 
	Me = 1, 
	Other = 2, 
	SameShip = 4, 
	OtherShip = 8, 
	SameFlotilla = 16, 
	OtherFlotilla = 32, 
	SameGroup = 64, 
	OtherGroup = 128, 
	EffectInitiator = 256, 
	EffectTarget = 512, 
	Alive = 1024, 
	Deactivated = 2048, 
	Destroyed = 4096, 
	SameModule = 8192, 
	OtherModule = 16384, 
	Arena = 32768, 
	Reinforcement = 65536, 
	Inactive = 0x20000, 
	MyMainTarget = 0x40000, 
}
