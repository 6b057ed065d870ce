/*
 * Bit flags for where entities are located: self, in orbit, or docked.
 */
using System;

[Flags]
public enum EntityLocationType
{
	None = 0, 
	Self = 1, 
	OrbitEntities = 2, 
	DockedEntities = 4
}
