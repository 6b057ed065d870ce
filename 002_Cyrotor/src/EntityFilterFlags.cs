/*
 * Bit flags that filter entities by identity and by empire.
 */
using System;

[Flags]
public enum EntityFilterFlags
{
	None = 0, 
	Me = 1, 
	Other = 2, 
	SameEmpire = 4, 
	OtherEmpire = 8
}
