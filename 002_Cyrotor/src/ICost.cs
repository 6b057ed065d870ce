/*
 * Cost entry with a resource name, two instant flags, a clone method, and a value computed from an
 * InterpreterContext.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ICost
{
	bool Instant { get; }
	bool InstantOnCompletion { get; }
	StaticString ResourceName { get; }
	ICost Clone();
	float GetValue(InterpreterContext context);
}
