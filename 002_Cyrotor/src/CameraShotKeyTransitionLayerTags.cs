/*
 * Bit flags for the transition layers of a camera key; All (7) combines Position, Rotation and
 * FieldOfView.
 */
using System;

[Flags]
public enum CameraShotKeyTransitionLayerTags
{
	None = 0, 
	Position = 1, 
	Rotation = 2, 
	FieldOfView = 4, 
	All = 7
}
