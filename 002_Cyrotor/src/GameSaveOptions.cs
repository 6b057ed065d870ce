/*
 * Bit flags choosing how a game save runs; several members are composites of other members' bits.
 */
using System;
[Flags]
public enum GameSaveOptions
{
	None = 0,
	Incremental = 1,
	/// <summary>
	/// 0x11 includes the Incremental bit 0x1, so AutoSave also tests true for Incremental; in the
	/// same way MemoryOnly 0x300 contains Memory 0x100, and InitialSave 0x20020 is QuickSave plus
	/// SaveInTempFolder.
	/// </summary>
	AutoSave = 0x11,
	QuickSave = 0x20,
	Closed = 0x40,
	Memory = 0x100,
	MemoryOnly = 0x300,
	Threaded = 0x1000,
	IgnoreAI = 0x10000,
	SaveInTempFolder = 0x20000,
	InitialSave = 0x20020
}
