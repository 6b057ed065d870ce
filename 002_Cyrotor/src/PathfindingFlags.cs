/*
 * Pathfinding bit flags. IgnoreAll is 16|32|64|128 = 240, and TradeRoutes is
 * IgnoreVision|IgnoreMovementSpeed|NoPortals = 656.
 */
using System;

[Flags]
public enum PathfindingFlags : int
{
	IgnoreVision = 16,
	IgnoreCloseBorder = 32,
	IgnoreInvisibleNodes = 64,
	IgnoreMovementSpeed = 128,
	FreeMovementOnly = 256,
	NoPortals = 512,
	Default = 0,
	IgnoreSupply = 1,
	IgnoreAll = 240,
	TradeRoutes = 656
}
