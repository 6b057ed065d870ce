/*
 * Bit flags for camera key transitions; SphericalRotation is the only option.
 */
using System;

[Flags]
public enum CameraShotKeyTransitionLayerOptions
{
	None = 0, 
	SphericalRotation = 1
}
