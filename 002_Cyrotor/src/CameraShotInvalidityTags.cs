/*
 * Bit flags for why a camera shot is invalid; All (-1) sets every bit.
 */
using System;

[Flags]
public enum CameraShotInvalidityTags
{
	None = 0, 
	EventPrerequisitesFailed = 1, 
	InvalidTargetsForKeys = 2, 
	TooEarly = 4, 
	TooLate = 8, 
	All = -1
}
