/*
 * Kinds of animation event: a trigger, or a boolean, integer or floating-point value.
 */
using System;

public enum AnimationEventType
{
	Trigger, 
	Boolean, 
	Integer, 
	FloatingPoint
}
