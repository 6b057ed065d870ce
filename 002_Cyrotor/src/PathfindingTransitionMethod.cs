/*
 * Bit flags for transition methods; None is zero, and the single bits combine.
 */
using System;

[Flags]
public enum PathfindingTransitionMethod
{
	None = 0,
	Warp = 1,
	Wormhole = 2,
	FreeMovement = 4,
	Portal = 8
}
