/*
 * Bit flags for one connection; values combine with bitwise OR, and None means no bit is set.
 */
using System;

[Flags]
public enum GameClientConnectionFlags
{
	None = 0x00000000,
	Bad = 0x00000001,
	Require = 0x00000002,
	Ping = 0x00000004,
}
