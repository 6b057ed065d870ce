/*
 * Bit flags for how a play resolved; Undefined is zero and the three others are single bits.
 */
using System;

[Flags]
public enum EncounterPlayStatusTags
{
	Undefined = 0, 
	Countered = 1, 
	Regular = 2, 
	Counter = 4
}
