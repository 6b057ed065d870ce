/*
 * Bit flags that modify a galaxy module's status; None is zero and ShipDesign is the single bit 1.
 */
using System;
[Flags]
public enum GalaxyModuleStatusModifier
{
	None = 0,
	ShipDesign = 1
}
