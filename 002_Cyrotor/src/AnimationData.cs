/*
 * Animation event data: a name, its event type, and the value as an untyped object.
 */
using System;

using Cyrotor;

public struct AnimationData
{
	public StaticString Name;

	public AnimationEventType Type;

	public object Value;
}
